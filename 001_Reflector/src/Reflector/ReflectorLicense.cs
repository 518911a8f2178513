/*
 * Runs a seven-day trial and passes license keys to native and remote validators. IsTrialExpired
 * calls CheckIsTrialExpired. On first run that check stores the current time as the trial start.
 * If the stored value cannot be parsed, is out of range or is more than seven days old, it
 * force-expires the license and overwrites the stored start, so later checks fail too.
 * CheckLicenseIsValid needs ReflectorNativeInstance assigned first. PhoneHome and ValidateBL each
 * build an SQLicenseValidation around the caller's callback and send the key with a
 * major.minor.build version string.
 */
using System;
using System.Reflection;
using SquirrelsWPFObjects;

namespace Reflector
{
    public class ReflectorLicense : SquirrelsProgramData
    {
        const string TAG = "RFLicense";

        /// <summary>
        /// Must be assigned before CheckLicenseIsValid runs, which throws while it is null.
        /// </summary>
        internal static RFServerWrapper.RFServerWrapper ReflectorNativeInstance;

        /// <summary>
        /// Static and shared across calls, so it holds whatever the most recent CheckIsTrialExpired
        /// run assigned.
        /// </summary>
        static DateTime _TrialStartDate;

        internal void PhoneHome(string licenseWitHyphens, Squirrels.ISQLicenseValidationCallback callback)
        {
            if (string.IsNullOrEmpty(licenseWitHyphens))
                return;

            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // A key that is null or empty has already returned above, and the request is skipped
            // once the registry flag says a phone-home already happened.
            if (!ReflectorRegistrySettings.PhonedHome)
            {
                Squirrels.SQLicenseValidation validate = new Squirrels.SQLicenseValidation(callback);
                if (ReflectorConfigSettings.UseQAEndpoints == true)
                    validate.SetUseQAEndpoints(true);
                validate.PhoneHome(licenseWitHyphens, v.Major.ToString() + "." + v.Minor.ToString() + "." + v.Build.ToString());
            }
        }

        internal void ValidateBL(string licenseWitHyphens, Squirrels.ISQLicenseValidationCallback callback)
        {
            if (string.IsNullOrEmpty(licenseWitHyphens))
                return;

            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Unlike PhoneHome, the request goes out only when the registry flag is already true.
            if (ReflectorRegistrySettings.BLWasValidated)
            {
                Squirrels.SQLicenseValidation validate = new Squirrels.SQLicenseValidation(callback);
                if (ReflectorConfigSettings.UseQAEndpoints == true)
                    validate.SetUseQAEndpoints(true);
                validate.ValidateBL(licenseWitHyphens, v.Major.ToString() + "." + v.Minor.ToString() + "." + v.Build.ToString());
            }
        }

        /// <summary>
        /// Nothing is cached: every read runs the full check again, which can log and write
        /// storage.
        /// </summary>
        internal static bool IsTrialExpired
        {
            get
            {
                return CheckIsTrialExpired();
            }
        }

        internal static DateTime TrialStartDate
        {
            get { return ReflectorLicense._TrialStartDate; }
            set { ReflectorLicense._TrialStartDate = value; }
        }

        static bool CheckIsTrialExpired()
        {
            // initialize to old date
            TrialStartDate = new DateTime(2017, 11, 1);

            string trialstart = GetTrialStart();
            if (string.IsNullOrEmpty(trialstart))
            {
                Squirrels.Logger.I(TAG, "[UX] [License] Trial not yet started");
                TrialStartDate = DateTime.Now;
                StoreTrialStart(SquirrelsConversion.ConvertDateTimeToString(TrialStartDate));
                return false;
            }
            else
            {
                // if the date is wildly incorrect or null, consider the trial expired.
                DateTime? trialStart;
                // Any of these sends the trial straight to expiry: text that fails to parse, no
                // value, a start before a fixed floor, or a start more than one day ahead. For
                // example, a start two days in the future is rejected.
                if (!SquirrelsWPFExtendedFunctionality.TryParseDateTime(trialstart, out trialStart) || !trialStart.HasValue || trialStart < new DateTime(2015, 2, 1) || trialStart > DateTime.Now.AddDays(1))
                {
                    Squirrels.Logger.I(TAG, "[UX] [License] Invalid trial date");
                    ReflectorRegistrySettings.ForceExpireLicense();
                    ExpireTrial();
                    return true;
                }

                TrialStartDate = trialStart.Value;

                // The window is inclusive. A start at noon stays valid through noon seven days
                // later, and the trial expires one tick after that.
                if (DateTime.Now <= trialStart.Value.AddDays(7))
                {
                    Squirrels.Logger.I(TAG, "[UX] [License] Trial valid");
                    return false;
                }
                else
                {
                    Squirrels.Logger.I(TAG, "[UX] [License] Trial expired");
                    ReflectorRegistrySettings.ForceExpireLicense();
                    ExpireTrial();
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns false for an empty key and whenever the native call throws; otherwise it passes
        /// the native result through.
        /// </summary>
        internal static bool? CheckLicenseIsValid(string license)
        {
            if (ReflectorNativeInstance == null)
                throw new NotImplementedException("ReflectorNativeInstance not set");

            if (string.IsNullOrEmpty(license))
                return false;

            try
            {
                return ReflectorNativeInstance.ValidateLicenseKey(license);
            }
            catch
            {
                return false;
            }
        }
        public static void ExpireTrial()
        {
            // Stores a date before the floor checked in CheckIsTrialExpired. Whether or not that
            // text parses, the next check reports the trial as expired.
            StoreTrialStart(new DateTime(2000, 1, 1).ToString());
        }

        internal static string FormatLicense(string license)
        {
            // Remove all spaces from entered string then terminate
            if (string.IsNullOrEmpty(license)) return null;
            // Only space characters are removed, so tabs and hyphens remain. For example, "AB CD"
            // becomes "ABCD\0".
            license = license.Replace(" ", "");
            // Adds one null terminator only if none is present, so calling this again does not
            // stack terminators.
            if (!license.EndsWith("\0")) { license = (license + "\0"); }
            return license;
        }
    }
}
