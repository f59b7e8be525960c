/*
 * Each member's value equals the hex digits in its name, for example Status10A = 0x10A = 266, with
 * None as 0; 0x108 and 0x10C have no member.
 */
namespace FiscalNetMd.FiscalDriver
{
    public enum FiscalStatusCode
    {
        None = 0,
        Status100 = 256,
        Status101 = 257,
        Status102 = 258,
        Status103 = 259,
        Status104 = 260,
        Status105 = 261,
        Status106 = 262,
        Status107 = 263,
        Status109 = 265,
        Status10A = 266,
        Status10B = 267,
        Status10D = 269,
        Status10E = 270,
        Status10F = 271,
        Status110 = 272,
        Status111 = 273,
        Status112 = 274,
        Status113 = 275
    }
}
