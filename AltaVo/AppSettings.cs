/*
 * Holds process-wide application state in static properties: application identity, the device
 * identifier, storage paths, the licence, remaining days, and host system details. Each property
 * is a plain get/set over a backing field with no validation. Strings start as empty rather than
 * null, and LicenceInfo starts as an empty instance, so readers such as AppMethods can dereference
 * them before anything is assigned and get empty or default values.
 */
using System;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using AltaVo.Models;

namespace AltaVo
{
	public static class AppSettings
	{
        static string idAplicatie = "";
        /// <summary>
        /// Internal properties are visible only inside this assembly; the public ones can also be
        /// set by code outside it.
        /// </summary>
        internal static string IdAplicatie
        {
            get { return idAplicatie; }
            set { idAplicatie = value; }
        }

        static string numeAplicatie = "";
        internal static string NumeAplicatie
        {
            get { return numeAplicatie; }
            set { numeAplicatie = value; }
        }


        /// <summary>
        /// Sent by LogErrorInCloud as AppError.DeviceIdentif.
        /// </summary>
        static string identificator = "";
        public static string Identificator
        {
            get { return identificator; }
            set { identificator = value; }
        }


        static string directorPersistentData = "";
        public static string DirectorPersistentData
        {
            get { return directorPersistentData; }
            set { directorPersistentData = value; }
        }

        static string fisierInfoLicente = "";
        internal static string FisierInfoLicente
        {
            get { return fisierInfoLicente; }
            set { fisierInfoLicente = value; }
        }

        /// <summary>
        /// AppMethods reads TenantName, FiscalCode, DeviceName and TenantID from this object;
        /// assigning null makes every cloud report fail silently.
        /// </summary>
        static LicenceInfo licenceInfo = new LicenceInfo();
		public static LicenceInfo LicenceInfo
		{
			get { return licenceInfo; }
			set { licenceInfo = value; }
		}

        static string infoDistribuitor = "";
        internal static string InfoDistribuitor
        {
            get { return infoDistribuitor; }
            set { infoDistribuitor = value; }
        }

        /// <summary>
        /// A double that starts at 0 until assigned.
        /// </summary>
        static double zileRamase = 0;
        public static double ZileRamase
        {
            get { return zileRamase; }
            set { zileRamase = value; }
        }

        static string operatingSystem = "";
        public static string OperatingSystem
        {
            get { return operatingSystem; }
            set { operatingSystem = value; }
        }

        static string osName = "";
        public static string OsName
        {
            get { return osName; }
            set { osName = value; }
        }

        static string entity = "";
        public static string Entity
        {
            get { return entity; }
            set { entity = value; }
        }

        /// <summary>
        /// Separate from LicenceInfo.FiscalCode; the cloud reports send the licence value, not this
        /// one.
        /// </summary>
        static string fiscalCode = "";
        public static string FiscalCode
        {
            get { return fiscalCode; }
            set { fiscalCode = value; }
        }

        static string locality = "";
        public static string Locality
        {
            get { return locality; }
            set { locality = value; }
        }

        static string systemName = "";
        public static string SystemName
        {
            get { return systemName; }
            set { systemName = value; }
        }

        static string systemInfo = "";
        public static string SystemInfo
        {
            get { return systemInfo; }
            set { systemInfo = value; }
        }

    }
}
