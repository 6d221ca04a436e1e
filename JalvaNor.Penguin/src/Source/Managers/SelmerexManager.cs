/*
 * Fetches and holds a user's selmerex tokens for two book types, picture and avi, each in a
 * default form and, when a period is given, a period-specific form, and answers credit, membership
 * and validity queries from them. GenerateSelmerexTokens is a coroutine that makes the service
 * calls one after another, parses each reply into a token field or records the service error, and
 * then refreshes the status icon and balloon. The query methods only read those fields, so before
 * generation has filled them they see null tokens and report zero credits, empty memberships and
 * no subscription. ClearData resets every token and error to null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using JetBrains.Annotations;

namespace JalvaNor.Penguin.Source.Managers
{
    /// <summary>
    /// Not a MonoBehaviour: GenerateSelmerexTokens only returns an IEnumerator, and its body,
    /// including the service calls, runs only as the caller steps through it, for example with
    /// StartCoroutine.
    /// </summary>
    public class SelmerexManager
    {
        private const string TAG = "SelmerexManager";

        // The current selmerex period
        private string period;

        // Tokens
        private WapitiToken selmerexPictureDefaultToken;
        private WapitiToken selmerexPicturePeriodToken;
        private WapitiToken selmerexAviDefaultToken;
        private WapitiToken selmerexAviPeriodToken;

        // Errors
        private ServiceError selmerexPictureDefaultError;
        private ServiceError selmerexPicturePeriodError;
        private ServiceError selmerexAviDefaultError;
        private ServiceError selmerexAviPeriodError;

        // Singleton-like
        private static SelmerexManager singleton;

        /// <summary>
        /// Requests run in a fixed order: picture default, avi default, then picture period and avi
        /// period only when selmerexPeriod is non-empty. Fields are not reset at the start, so a
        /// token or error left by an earlier run stays unless this run overwrites it; ClearData
        /// resets them.
        /// </summary>
        public IEnumerator GenerateSelmerexTokens(WapitiUser user, [CanBeNull] string selmerexPeriod)
        {
            // Stored before the account check, so Period and IsSpecialPeriod reflect the requested
            // period even when the user has no selmerex account.
            period = selmerexPeriod;

            // Get the selmerex account of the user
            WapitiAccount selmerexAccount = user.GetAccount("selmerex");

            // If the user doesn't have a selmerex account, they aren't registered in selmerex
            if (selmerexAccount == null)
            {
                // Without an account all four slots get the same error and no service call is
                // made; the coroutine ends before RefreshVisuals, so the icon and balloon are not
                // refreshed on this path.
                selmerexPictureDefaultError = ServiceError.SELMEREX_NO_PROVISIONING;
                selmerexPicturePeriodError = ServiceError.SELMEREX_NO_PROVISIONING;
                selmerexAviDefaultError = ServiceError.SELMEREX_NO_PROVISIONING;
                selmerexAviPeriodError = ServiceError.SELMEREX_NO_PROVISIONING;

                yield break;
            }

            // Generate tokens for the user
            ServiceCall call;

            // First, the default tokens

            // Generate picture default token
            call = ServiceManager.CreateGenerateSelmerexToken(selmerexAccount.External, "picture");
            yield return call.CallService();

            // A service exception stores its error code and leaves the token field untouched; a
            // successful reply whose XML fails to parse is only logged, so this call then sets
            // neither the token nor the error.
            if (call.ServiceResult.ServiceException != null)
            {
                PLog.Exception(TAG, "Failed to generate selmerex token for picture (default period)", call.ServiceResult.ServiceException, "GenerateSelmerexTokens");
                selmerexPictureDefaultError = call.ServiceResult.ServiceException.Error;
            }
            else
            {
                try
                {
                    // A successful parse does not clear this slot's error field, so an error from
                    // an earlier run can sit beside a fresh token.
                    selmerexPictureDefaultToken = WapitiToken.ParseFromXml(call.ServiceResult.Result);
                }
                catch (Exception e)
                {
                    PLog.Exception(TAG, "Failed to parse selmerex token for picture (default period)", e, "GenerateSelmerexTokens");
                }
            }

            // Generate avi default token
            call = ServiceManager.CreateGenerateSelmerexToken(selmerexAccount.External, "avi");
            yield return call.CallService();

            if (call.ServiceResult.ServiceException != null)
            {
                PLog.Exception(TAG, "Failed to generate selmerex token for avi (default period)", call.ServiceResult.ServiceException, "GenerateSelmerexTokens");
                selmerexAviDefaultError = call.ServiceResult.ServiceException.Error;
            }
            else
            {
                try
                {
                    selmerexAviDefaultToken = WapitiToken.ParseFromXml(call.ServiceResult.Result);
                }
                catch (Exception e)
                {
                    PLog.Exception(TAG, "Failed to parse selmerex token for avi (default period)", e, "GenerateSelmerexTokens");
                }
            }

            // If we're also supposed to have tokens for a selmerex period, generate those as well
            if (!String.IsNullOrEmpty(period))
            {
                // Generate picture period token
                call = ServiceManager.CreateGenerateSelmerexToken(selmerexAccount.External, "picture", period);
                // Period requests pass the period as a third argument and otherwise get the same
                // exception and parse handling as the default ones.
                yield return call.CallService();

                if (call.ServiceResult.ServiceException != null)
                {
                    PLog.Exception(TAG, "Failed to generate selmerex token for picture (period '" + period + "')", call.ServiceResult.ServiceException, "GenerateSelmerexTokens");
                    selmerexPicturePeriodError = call.ServiceResult.ServiceException.Error;
                }
                else
                {
                    try
                    {
                        selmerexPicturePeriodToken = WapitiToken.ParseFromXml(call.ServiceResult.Result);
                    }
                    catch (Exception e)
                    {
                        PLog.Exception(TAG, "Failed to parse selmerex token for picture (period '" + period + "')", e, "GenerateSelmerexTokens");
                    }
                }

                // Generate avi period token
                call = ServiceManager.CreateGenerateSelmerexToken(selmerexAccount.External, "avi", period);
                yield return call.CallService();

                if (call.ServiceResult.ServiceException != null)
                {
                    PLog.Exception(TAG, "Failed to generate selmerex token for avi (period '" + period + "')", call.ServiceResult.ServiceException, "GenerateSelmerexTokens");
                    selmerexAviPeriodError = call.ServiceResult.ServiceException.Error;
                }
                else
                {
                    try
                    {
                        selmerexAviPeriodToken = WapitiToken.ParseFromXml(call.ServiceResult.Result);
                    }
                    catch (Exception e)
                    {
                        PLog.Exception(TAG, "Failed to parse selmerex token for picture (selmerex period '" + period + "')", e, "GenerateSelmerexTokens");
                    }
                }
            }

            // Reached after every requested call, whether each succeeded or failed, so the icon
            // and balloon redraw from whatever tokens and errors are now stored.
            RefreshVisuals();
        }

        // When we've acquired the necessary tokens, refresh the balloon and the icon
        private void RefreshVisuals()
        {
            SelmerexStatusIcon.Refresh();
            SelmerexStatusBalloon.Refresh();
        }

        /// <summary>
        /// Does not reset period, so Period and IsSpecialPeriod keep the last requested value until
        /// the next GenerateSelmerexTokens call.
        /// </summary>
        public void ClearData()
        {
            selmerexPictureDefaultToken = null;
            selmerexPicturePeriodToken = null;
            selmerexAviDefaultToken = null;
            selmerexAviPeriodToken = null;

            selmerexPictureDefaultError = null;
            selmerexPicturePeriodError = null;
            selmerexAviDefaultError = null;
            selmerexAviPeriodError = null;
        }

        // ==================================================================  Info

        // Returns [sub_identifier → count] dictionary for the picture selmerex token, or empty dictionary if there are none
        public Dictionary<string, int> GetPictureMemberships()
        {
            // Reads only the default picture token; memberships on the period token are not
            // included.
            return GetMemberships(selmerexPictureDefaultToken);
        }

        // Returns [sub_identifier → count] dictionary for the avi selmerex token, or empty dictionary if there are none
        public Dictionary<string, int> GetAviMemberships()
        {
            return GetMemberships(selmerexAviDefaultToken);
        }

        // Returns [sub_identifier → count] dictionary for a given token, or empty dictionary if there are none
        private static Dictionary<string, int> GetMemberships(WapitiToken token)
        {
            // A new dictionary is built on every call, so callers can change it without affecting
            // the stored tokens.
            Dictionary<string, int> memberships = new Dictionary<string, int>();

            if (token == null)
            {
                return memberships;
            }

            // Get the membership meta property
            string metaProperty = token.GetMetaProperty("memberships");

            if (metaProperty == null)
            {
                return memberships;
            }

            // Expects entries of the form key:count separated by semicolons; for example
            // "a:3;;b:5" yields {a:3, b:5}, since the empty entry between the two semicolons is
            // dropped.
            string[] membershipEntries = metaProperty.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string membershipEntry in membershipEntries)
            {
                string[] pair = membershipEntry.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                // Entries without exactly two non-empty parts are logged and skipped: "a:1:2"
                // splits into three parts, and ":5" into one because the empty key is removed.
                if (pair.Length != 2)
                {
                    PLog.Error(TAG, "Failed to split pair: '" + membershipEntry + "'", "GetMemberships");
                    continue;
                }

                // Parse the count of books in the sub identifier
                int count;
                // A non-numeric count such as "a:x" is logged and the entry skipped rather than
                // stored as zero.
                if (!Int32.TryParse(pair[1], out count))
                {
                    PLog.Error(TAG, "Failed to parse '" + pair[1] + "' to int", "GetMemberships");
                    continue;
                }

                // Verify that there's no duplicate membership info - should never happen
                if (memberships.ContainsKey(pair[0]))
                {
                    // On duplicate keys the first occurrence wins: "a:1;a:2" yields {a:1}.
                    PLog.Warning(TAG, "Duplicate membership key '" + pair[0] + "'", "GetMemberships");
                    continue;
                }

                memberships.Add(pair[0], count);
            }

            return memberships;
        }

        // ==================================================================  Misc properties, getters & setters
        // ==================================================================

        // Misc properties, getters & setters ==============================

        public ServiceError SelmerexPictureDefaultError
        {
            get { return selmerexPictureDefaultError; }
        }

        public ServiceError SelmerexAviDefaultError
        {
            get { return selmerexAviDefaultError; }
        }

        public string Period
        {
            get { return period; }
        }

        public bool IsSpecialPeriod
        {
            get { return !String.IsNullOrEmpty(period); }
        }

        /// <summary>
        /// True whenever a default picture token was parsed, even if its remaining activations are
        /// zero; the period token is not considered.
        /// </summary>
        public bool HasPictureSubscription
        {
            get
            {
                return selmerexPictureDefaultToken != null;
            }
        }

        public bool HasAviSubscription
        {
            get
            {
                return selmerexAviDefaultToken != null;
            }
        }

        // Return desirable token for borrowing this product
        public WapitiToken GetSelmerexTokenForBorrow(WapitiProduct.WapitiProductBookType bookType)
        {
            // For each type the period token wins if it has at least one remaining activation,
            // else the default token if it does, else null; a null token counts as zero. For
            // example, period remaining 0 and default remaining 2 returns the default token. Any
            // other book type gets null.
            switch (bookType)
            {
                case WapitiProduct.WapitiProductBookType.Avi:
                    // Prefer the special period token for avi if it exists
                    if (GetIntConstraint(selmerexAviPeriodToken, "remaining_activations") > 0)
                    {
                        return selmerexAviPeriodToken;
                    }
                    // Otherwise, return the default one if it's non-null and has credits
                    return GetIntConstraint(selmerexAviDefaultToken, "remaining_activations") > 0 ? selmerexAviDefaultToken : null;

                case WapitiProduct.WapitiProductBookType.Picture:
                    // Prefer the special period token for picture if it exists
                    if (GetIntConstraint(selmerexPicturePeriodToken, "remaining_activations") > 0)
                    {
                        return selmerexPicturePeriodToken;
                    }
                    // Otherwise, return the default one if it's non-null and has credits
                    return GetIntConstraint(selmerexPictureDefaultToken, "remaining_activations") > 0 ? selmerexPictureDefaultToken : null;

                default:
                    return null;
            }
        }

        // Return total number of credits for a subscription
        public int GetMaxCredits(WapitiProduct.WapitiProductBookType bookType, bool periodSpecific = false)
        {
            // With periodSpecific left false this reads the default token's max_activations; a
            // missing token gives 0.
            return GetConstraintValue(bookType, periodSpecific, "max_activations");
        }

        // Return remaining number of credits for a subscription
        public int GetRemainingCredits(WapitiProduct.WapitiProductBookType bookType, bool periodSpecific)
        {
            return GetConstraintValue(bookType, periodSpecific, "remaining_activations");
        }

        // Return remaining number of credits for a subscription
        public int GetRemainingCredits(WapitiProduct.WapitiProductBookType bookType)
        {
            // Sums both tokens of one type: a period token with 2 remaining and a default token
            // with 3 gives 5, and a missing token adds 0.
            return (GetConstraintValue(bookType, true, "remaining_activations")
                    + GetConstraintValue(bookType, false, "remaining_activations"));
        }

        // Overall remaining credits (regardless of type etc.)
        public int GetTotalRemainingCredits()
        {
            // Adds the default and period remaining activations for avi and picture, four values
            // in all, each 0 when its token is missing.
            return (GetRemainingCredits(WapitiProduct.WapitiProductBookType.Avi, false)
                    + GetRemainingCredits(WapitiProduct.WapitiProductBookType.Avi, true)
                    + GetRemainingCredits(WapitiProduct.WapitiProductBookType.Picture, false)
                    + GetRemainingCredits(WapitiProduct.WapitiProductBookType.Picture, true));
        }
        
        // Return valid until date for a subscription
        public DateTime GetValidUntil(WapitiProduct.WapitiProductBookType bookType, bool periodSpecific = false)
        {
            // Unlike the credit getters, this reads LicenseValidUntil from the chosen token
            // without a null check, so it expects that token to have been generated.
            switch (bookType)
            {
                case WapitiProduct.WapitiProductBookType.Avi:
                    return periodSpecific ? selmerexAviPeriodToken.LicenseValidUntil : selmerexAviDefaultToken.LicenseValidUntil;
                
                case WapitiProduct.WapitiProductBookType.Picture:
                    return periodSpecific ? selmerexPicturePeriodToken.LicenseValidUntil : selmerexPictureDefaultToken.LicenseValidUntil;
                
                default:
                    PLog.Error(TAG, "Unknown wapiti product type", "GetValidUntil");
                    // Unknown book types are logged and get DateTime.MinValue.
                    return DateTime.MinValue;
            }
        }

        // Return int value for one of the available constraint values
        private int GetConstraintValue(WapitiProduct.WapitiProductBookType bookType, bool periodSpecific, string constraintName)
        {
            // Picks one of the four tokens from the book type and periodSpecific, then reads the
            // named constraint from it; unknown types are logged and give 0.
            switch (bookType)
            {
                case WapitiProduct.WapitiProductBookType.Avi:
                    return GetIntConstraint(periodSpecific ? selmerexAviPeriodToken : selmerexAviDefaultToken, constraintName);

                case WapitiProduct.WapitiProductBookType.Picture:
                    return GetIntConstraint(periodSpecific ? selmerexPicturePeriodToken : selmerexPictureDefaultToken, constraintName);

                default:
                    PLog.Error(TAG, "Unknown wapiti product type", "GetConstraintValue");
                    return 0;
            }
        }

        // Utility function to fetch a required constraint from a token, returning zero if it was not found
        private static int GetIntConstraint(WapitiToken token, string constraintName)
        {
            // A null token returns 0 without logging, whereas a token lacking the constraint logs
            // an error before returning 0.
            if (token == null)
            {
                return 0;
            }

            string constraintProperty = token.GetConstraintProperty(constraintName);

            if (constraintProperty == null)
            {
                PLog.Error(TAG, "Token did not contain '" + constraintName + "' constraint.", "GetIntConstraint");
                return 0;
            }

            int constraint;
            // When parsing fails the error is logged and the method still returns whatever
            // ParseInt wrote to the out value.
            if (!ParseUtil.ParseInt(constraintProperty, 0, out constraint))
            {
                PLog.Error(TAG, "Failed to parse constraint '" + constraintName + "' to int (string = '" + constraintProperty + "')", "GetIntConstraint");
            }

            return constraint;
        }

        // ==================================================================  Singleton-like

        // Singleton-like
        private SelmerexManager()
        {
            // This constructor intentionally left blank
        }

        // Singleton-like
        public static SelmerexManager Instance
        {
            get
            {
                // Created on the first access and reused afterwards; with the constructor private,
                // this property is the only way to obtain an instance.
                if (singleton == null)
                {
                    singleton = new SelmerexManager();
                }

                return singleton;
            }
        }
    }

}
