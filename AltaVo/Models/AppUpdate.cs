/*
 * Describes one released version: name, number, release date, notes, target operating system and
 * download link. VersionNumber is text, and both IDs are nullable.
 */
using System;

namespace AltaVo.Models
{
    public class AppUpdate
    {
        public string ID { get; set; }
        public string VersionName { get; set; }
        public string VersionNumber { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string UpdateInfo { get; set; }
        public string OperatingSystem { get; set; }
        public string DownloadLink { get; set; }
        public int? AppTenantServiceID { get; set; }
        public int? AppServerID { get; set; }
        public long LastModifUtc { get; set; }
    }
}
