/*
 * Lists the results VerificaLicenta can report, stored as ushort, with values assigned by position
 * from 0 to 11 as the trailing comments show.
 */
namespace AltaVo.Models
{
    /// <summary>
    /// Inserting or reordering members shifts every later number, so values that were saved or sent
    /// elsewhere would then map to other statuses.
    /// </summary>
    public enum LicenceStatus : ushort
    {
        InTrial,                                        //000
        TrialExpired,                                   //001
        ValidLicenseInSubscription,                     //002
        ValidLicenseInSubscriptionUnder10Days,          //003
        ValidLicenseNoSubscription,                     //004
        ValidLicenseOutOfSubscription,                  //005
        InvalidLicense,                                 //006                
        InvalidLicenseChangedIdentifier,                //007
        InvalidLicenseChangedFiscalCode,                //008
        ErrorOnRetrievingLicense,                       //009
        LockedDevice,                                   //010
        LockedAccount                                   //011
    }
}
