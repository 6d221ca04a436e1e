using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using UnityEngine;

namespace JalvaNor.Penguin.Services
{
    /**
     * Encapsulates all kinds of service errors.
     */
    public sealed class ServiceError
    {
        // ==== General

        /**
         * When the service provider returns a error code we don't recognize.
         */
        public static readonly ServiceError UNKNOWN_ERROR_CODE = new ServiceError("I00000", "UNKNOWN_ERROR_CODE");

        /**
         * When the services return data does not conform to the expected results.
         */
        public static readonly ServiceError UNEXPECTED_RESPONSE_CODE = new ServiceError("I00001", "UNEXPECTED_RESPONSE_CODE");

        /**
         * When the service provider returns a 404 or other unknown code.
         */
        public static readonly ServiceError SERVICE_UNREACHABLE = new ServiceError("I00002", "SERVICE_UNREACHABLE");

        /**
         * When we encountered an IOException, and the error code seems to be ENOSPC, cfr. [ENOSPC](http://stackoverflow.com/questions/658359/how-do-you-simulate-the-no-space-left-on-device-error-on-linux)
         */
        public static readonly ServiceError DISK_FULL = new ServiceError("I00003", "DISK_FULL");

        /**
         * Something internal to the service went wrong. Identifier for the (internal) error log.
         */
        public static readonly ServiceError INTERNAL_ERROR = new ServiceError("E95382", "INTERNAL_ERROR");

        /**
         * A generic error, that the original exception is not important but logged.
         */
        public static readonly ServiceError UNEXPECTED_ERROR = new ServiceError("E45370", "UNEXPECTED_ERROR");

        /**
         * Thrown if the application could not connect to the Wapiti Server.
         */
        public static readonly ServiceError SERVICE_FAILED = new ServiceError("E89827", "SERVICE_FAILED");

        /**
         * The Wapiti Service exceeded the connection time out.
         */
        public static readonly ServiceError SERVICE_TIMEOUT = new ServiceError("E15688", "SERVICE_TIMEOUT");

        /**
         * 503 Response
         */
        public static readonly ServiceError SERVICE_MAINTENANCE = new ServiceError("E71707", "SERVICE_MAINTENANCE");

        /**
         * Thrown if the Wapiti Server or the Database was not available.
         */
        public static readonly ServiceError SERVICE_UNAVAILABLE = new ServiceError("E58552", "SERVICE_UNAVAILABLE");

        /**
         * If the service got a 410 response (gone)
         */
        public static readonly ServiceError SERVICE_GONE = new ServiceError("E90982", "SERVICE_GONE");

        // Designer Alerts for all services

        /**
         * Thrown if the service could not connect to the database.
         */
        public static readonly ServiceError DATABASE_CONNECTION_FAILED = new ServiceError("E53429", "DATABASE_CONNECTION_FAILED");

        /**
         * Thrown if the user account is disabled.
         */
        public static readonly ServiceError USER_DISABLED = new ServiceError("E44783", "USER_DISABLED");

        /**
         * Thrown if a user name could not be found.
         */
        public static readonly ServiceError USER_NOT_FOUND = new ServiceError("E12308", "USER_NOT_FOUND");

        /**
         * Thrown if no user is authenticated
         */
        public static readonly ServiceError USER_NOT_AUTHENTICATED = new ServiceError("E53370", "USER_NOT_AUTHENTICATED");

        /**
         * The user is not verified.
         */
        public static readonly ServiceError USER_NOT_VERIFIED = new ServiceError("E22905", "USER_NOT_VERIFIED");

        /**
         * User account conflicts with a already known user.
         */
        public static readonly ServiceError USER_DUPLICATE_USERNAME = new ServiceError("E34978", "USER_DUPLICATE_USERNAME");

        /**
         * User account conflicts with a already known user.
         */
        public static readonly ServiceError USER_DUPLICATE_EMAIL = new ServiceError("E82931", "USER_DUPLICATE_EMAIL");

        /**
         * The user type is unknown.
         */
        public static readonly ServiceError USER_TYPE_UNKNOWN = new ServiceError("E46301", "USER_TYPE_UNKNOWN");

        /**
         * Password doesn't match.
         */
        public static readonly ServiceError PASSWORD_INCORRECT = new ServiceError("E73550", "PASSWORD_INCORRECT");

        /**
         * Password is not valid.
         */
        public static readonly ServiceError PASSWORD_NOT_COMPLIANT = new ServiceError("E76677", "PASSWORD_NOT_COMPLIANT");

        /**
         * Thrown if a library card is not yet activated.
         */
        public static readonly ServiceError LICENSE_NOT_ACTIVATED = new ServiceError("E60923", "LICENSE_NOT_ACTIVATED");

        /**
         * Thrown if a library card is already activated.
         */
        public static readonly ServiceError LICENSE_ALREADY_ACTIVATED = new ServiceError("E85128", "LICENSE_ALREADY_ACTIVATED");

        /**
         * Thrown if the maximum number of users with a permanent license has been reached.
         */
        public static readonly ServiceError TOKEN_CONSTRAINT_VIOLATED_MAX_USERS = new ServiceError("E86880", "TOKEN_CONSTRAINT_VIOLATED_MAX_USERS");

        /**
         * Thrown if the maximum number of installations with a permanent license has been reached for a user.
         */
        public static readonly ServiceError TOKEN_CONSTRAINT_VIOLATED_MAX_INSTALLATIONS = new ServiceError("E74632", "TOKEN_CONSTRAINT_VIOLATED_MAX_INSTALLATIONS");

        /**
         * Thrown if certain constraints are not respected for this token.
         */
        public static readonly ServiceError TOKEN_CONSTRAINT_VIOLATED = new ServiceError("E68249", "TOKEN_CONSTRAINT_VIOLATED");

        /**
         * Thrown if the QR code is linked to a user already.
         */
        public static readonly ServiceError TOKEN_EVROVO_QR_LINKED = new ServiceError("E22019", "TOKEN_EVROVO_QR_LINKED");

        /**
         * Thrown if the QR code is unknown.
         */
        public static readonly ServiceError TOKEN_EVROVO_QR_UNKNOWN = new ServiceError("E24308", "TOKEN_EVROVO_QR_UNKNOWN");

        /**
         * Thrown if the ticket is no longer active from the back-office perspective.
         */
        public static readonly ServiceError TICKET_DISABLED = new ServiceError("E85382", "TICKET_DISABLED");

        /**
         * Thrown if the given token was not found in the cache, or the request came before the ticket request.
         */
        public static readonly ServiceError TICKET_NOT_FOUND = new ServiceError("E20275", "TICKET_NOT_FOUND");

        /**
         * Thrown if the ticket on the Wapiti server already expired.
         */
        public static readonly ServiceError TICKET_EXPIRED = new ServiceError("E77313", "TICKET_EXPIRED");

        /**
         * Thrown if the ticket is already used once.
         */
        public static readonly ServiceError TICKET_USED = new ServiceError("E86276", "TICKET_USED");

        /**
         * The source type is unknown.
         */
        public static readonly ServiceError SOURCE_TYPE_UNKNOWN = new ServiceError("E44004", "SOURCE_TYPE_UNKNOWN");

        /// <summary>
        /// There was an issue with Selmerex.
        /// </summary>
        public static readonly ServiceError SELMEREX_SERVICES_FAILED = new ServiceError("E30479", "SELMEREX_SERVICES_FAILED");

        /// <summary>
        /// Invalid or unknown username.
        /// </summary>
        public static readonly ServiceError SELMEREX_USER_NOT_FOUND = new ServiceError("E25221", "SELMEREX_USER_NOT_FOUND");

        /// <summary>
        /// User is not authenticated.
        /// </summary>
        public static readonly ServiceError SELMEREX_USER_NOT_AUTHENTICATED = new ServiceError("E49229", "SELMEREX_USER_NOT_AUTHENTICATED");

        /// <summary>
        /// Incomplete profile.
        /// </summary>
        public static readonly ServiceError SELMEREX_PROFILE_INCOMPLETE = new ServiceError("E39216", "SELMEREX_PROFILE_INCOMPLETE");

        /// <summary>
        /// User account is invalid.
        /// </summary>
        public static readonly ServiceError SELMEREX_ACCOUNT_NOT_VERIFIED = new ServiceError("E56902", "SELMEREX_ACCOUNT_NOT_VERIFIED");

        /// <summary>
        /// No active licenses are found for the user, or the particular content in question.
        /// </summary>
        public static readonly ServiceError SELMEREX_NO_PROVISIONING = new ServiceError("E99205", "SELMEREX_NO_PROVISIONING");

        /// <summary>
        /// There are no libraries found for this account.
        /// </summary>
        public static readonly ServiceError SELMEREX_NO_LIBRARIES = new ServiceError("E14746", "SELMEREX_NO_LIBRARIES");

        /// <summary>
        /// No validation parameters could be found in the response for this licence.
        /// </summary>
        public static readonly ServiceError SELMEREX_NO_VALIDATION = new ServiceError("E91453", "SELMEREX_NO_VALIDATION");

        /// <summary>
        /// There is no active subscription for the user in question.
        /// </summary>
        public static readonly ServiceError SELMEREX_NO_SUBSCRIPTION = new ServiceError("E66302", "SELMEREX_NO_SUBSCRIPTION");

        /// <summary>
        /// If the connect account lacks the correct verifications to be eligable to use the Wapiti platform.
        /// </summary>
        public static readonly ServiceError FACEBOOK_ACCOUNT_NOT_VERIFIED = new ServiceError("E39908", "FACEBOOK_ACCOUNT_NOT_VERIFIED");

        /// <summary>
        /// Like the Facebook entry above, this code is included in the ByCode lookup, so server
        /// replies carrying it resolve to this instance rather than UNKNOWN_ERROR_CODE.
        /// </summary>
        public static readonly ServiceError FACEBOOK_PROFILE_INCOMPLETE = new ServiceError("E19681", "FACEBOOK_PROFILE_INCOMPLETE");
        public static readonly ServiceError FACEBOOK_SERVICES_FAILED = new ServiceError("E94732", "FACEBOOK_SERVICES_FAILED");

        /// <summary>
        /// If the connect account lacks the correct verifications to be eligable to use the Wapiti platform.
        /// </summary>
        public static readonly ServiceError GOOGLE_ACCOUNT_NOT_VERIFIED = new ServiceError("E42141", "GOOGLE_ACCOUNT_NOT_VERIFIED");

        /// <summary>
        /// Like the Google entry above, this code is included in the ByCode lookup.
        /// </summary>
        public static readonly ServiceError GOOGLE_PROFILE_INCOMPLETE = new ServiceError("E84713", "GOOGLE_PROFILE_INCOMPLETE");
        public static readonly ServiceError GOOGLE_SERVICES_FAILED = new ServiceError("E15329", "GOOGLE_SERVICES_FAILED");

        // ==== Apple StoreKit

        /**
     * Thrown if SKServices returned an error implying the login is not valid.
     */
        public static readonly ServiceError APPLE_SERVICES_FAILED = new ServiceError("E60948", "APPLE_SERVICES_FAILED");

        /**
     * Thrown if for any reason an Apple purchase fails.
     */
        public static readonly ServiceError APPLE_PURCHASE_FAILED = new ServiceError("E83162", "APPLE_PURCHASE_FAILED");

        /**
     * Thrown if for SKPaymentTransactionStateFailed and error.code is SKErrorPaymentInvalid.
     */
        public static readonly ServiceError APPLE_PURCHASE_HACKED = new ServiceError("E90159", "APPLE_PURCHASE_HACKED");

        /**
     * Thrown if for SKPaymentTransactionStateFailed and error.code is SKErrorPaymentNotAllowed.
     */
        public static readonly ServiceError APPLE_PURCHASE_UNAVAILABLE = new ServiceError("E42205", "APPLE_PURCHASE_UNAVAILABLE");

        /// <summary>
        /// Thrown if the purchase flow in the play store returns RESULT_ERROR or something unexpected.
        /// </summary>
        public static readonly ServiceError GOOGLE_PURCHASE_FAILED = new ServiceError("E78295", "GOOGLE_PURCHASE_FAILED");

        /// <summary>
        /// Thrown if the purchase flow in the play store returns RESULT_USER_CANCELLED, RESULT_ERROR_DEVELOPER_ERROR,
        /// RESULT_ERROR_DEVELOPER_ERROR or RESULT_BILLING_UNAVAILABLE.
        /// </summary>
        public static readonly ServiceError GOOGLE_PURCHASE_UNAVAILABLE = new ServiceError("E27289", "GOOGLE_PURCHASE_UNAVAILABLE");

        // ==== Generic services code

        /**
         * Translate a service error code to a service error instance, or UNKNOWN_ERROR_CODE if the code is unknown.
         * @param code the request error code
         * @return the service error instance
         */
        public static ServiceError ByCode(string code)
        {
            // Every constant that should be recognised in a server reply must be added here. A
            // code left out of this list falls through to UNKNOWN_ERROR_CODE even though a
            // matching static field exists. The list is rebuilt on every call, so lookups cost one
            // allocation and a linear scan of about fifty entries.
            var errors = new List<ServiceError>
            {
                UNKNOWN_ERROR_CODE,
                UNEXPECTED_RESPONSE_CODE,
                SERVICE_UNREACHABLE,
                DISK_FULL,
                INTERNAL_ERROR,
                UNEXPECTED_ERROR,
                SERVICE_FAILED,
                SERVICE_TIMEOUT,
                SERVICE_MAINTENANCE,
                SERVICE_UNAVAILABLE,
                SERVICE_GONE,
                DATABASE_CONNECTION_FAILED,
                USER_DISABLED,
                USER_NOT_FOUND,
                USER_NOT_AUTHENTICATED,
                USER_NOT_VERIFIED,
                USER_DUPLICATE_USERNAME,
                USER_DUPLICATE_EMAIL,
                USER_TYPE_UNKNOWN,
                PASSWORD_INCORRECT,
                PASSWORD_NOT_COMPLIANT,
                LICENSE_NOT_ACTIVATED,
                LICENSE_ALREADY_ACTIVATED,
                TOKEN_CONSTRAINT_VIOLATED_MAX_USERS,
                TOKEN_CONSTRAINT_VIOLATED_MAX_INSTALLATIONS,
                TOKEN_CONSTRAINT_VIOLATED,
                TOKEN_EVROVO_QR_LINKED,
                TOKEN_EVROVO_QR_UNKNOWN,
                TICKET_DISABLED,
                TICKET_NOT_FOUND,
                TICKET_EXPIRED,
                TICKET_USED,
                SOURCE_TYPE_UNKNOWN,
                SELMEREX_SERVICES_FAILED,
                SELMEREX_USER_NOT_FOUND,
                SELMEREX_USER_NOT_AUTHENTICATED,
                SELMEREX_PROFILE_INCOMPLETE,
                SELMEREX_ACCOUNT_NOT_VERIFIED,
                SELMEREX_NO_PROVISIONING,
                SELMEREX_NO_LIBRARIES,
                SELMEREX_NO_VALIDATION,
                SELMEREX_NO_SUBSCRIPTION,
                FACEBOOK_ACCOUNT_NOT_VERIFIED,
                FACEBOOK_PROFILE_INCOMPLETE,
                FACEBOOK_SERVICES_FAILED,
                GOOGLE_ACCOUNT_NOT_VERIFIED,
                GOOGLE_PROFILE_INCOMPLETE,
                GOOGLE_SERVICES_FAILED,
                APPLE_SERVICES_FAILED,
                APPLE_PURCHASE_FAILED,
                APPLE_PURCHASE_HACKED,
                APPLE_PURCHASE_UNAVAILABLE,
                GOOGLE_PURCHASE_FAILED,
                GOOGLE_PURCHASE_UNAVAILABLE
            };

            // Matching ignores case, so "e95382" and "E95382" both resolve to INTERNAL_ERROR. This
            // is the same comparison that Equals and GetHashCode use.
            foreach (var error in errors)
                if (string.Equals(code, error.Code, StringComparison.OrdinalIgnoreCase))
                    return error;

            // A null or empty code never matches a listed code, so it also ends up here.
            return UNKNOWN_ERROR_CODE;
        }

        // ==== Constructor logic, generic state object stuff

        private readonly string code;
        /// <summary>
        /// This is the symbolic name, such as "SERVICE_TIMEOUT", not user-facing text. The text
        /// shown to users comes from GetLocalizedErrorMessage.
        /// </summary>
        private readonly string message;

        /// <summary>
        /// The constructor is private, so the static fields above are the only instances. Even so,
        /// equality goes by code, not by reference.
        /// </summary>
        private ServiceError(string code, string message)
        {
            this.code = code;
            this.message = message;
        }

        /// <summary>
        /// The code is the identity of an error. It is used for equality, hashing, the ByCode
        /// lookup and the localisation key.
        /// </summary>
        public string Code => code;

        public string Message => message;

        public override string ToString()
        {
            // Example output: "[ServiceError: Code=E15688, Message=SERVICE_TIMEOUT]".
            // ServiceException.Message builds on this string.
            return string.Format("[ServiceError: Code={0}, Message={1}]", Code, Message);
        }

#region equals

        /// <summary>
        /// Only the code is compared, ignoring case. The message takes no part, so two instances
        /// with the same code are equal whatever their message.
        /// </summary>
        private bool Equals(ServiceError other)
        {
            return string.Equals(code, other.code, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type check. Because the class is sealed, this only rejects objects of
            // unrelated types.
            if (obj.GetType() != GetType()) return false;
            return Equals((ServiceError)obj);
        }

        public override int GetHashCode()
        {
            // The hash must use the same case-insensitive comparer as Equals, so that codes
            // differing only in case land in the same bucket.
            return (code != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(code) : 0);
        }

#endregion

        // ==== Presentation logic

        public string GetLocalizedErrorMessage()
        {
            // The key is built from the code, not the name. For example, INTERNAL_ERROR looks up
            // "services.error.E95382".
            var localizedMessage = "services.error." + code;
            string message;
            if (LanguageManager.Instance.HasLocalisedString(localizedMessage))
            {
                message = LanguageManager.Instance.GetLocalisedString(localizedMessage);
            }
            else
            {
                // When a code has no translation, the generic UNEXPECTED_ERROR text is used
                // instead. The postfix below still shows the original code.
                PLog.Warning("ServiceError", "No localized message for error code '" + code + "'", "GetLocalizedErrorMessage");
                // The nested call appends its own postfix, so this message carries the E45370
                // postfix as well as the original code's postfix added below.
                message = UNEXPECTED_ERROR.GetLocalizedErrorMessage();
            }

            // "services.error.postfix" is a format string whose {0} receives the code. It sits
            // after a blank line so the code can be quoted to support.
            message = message + "\n\n" + string.Format(LanguageManager.Instance.GetLocalisedString("services.error.postfix"), code);
            return message;
        }

        public AudioClip GetErrorAudio()
        {
            // Only these three server-side errors have their own sound. Every other code,
            // including SERVICE_TIMEOUT and SERVICE_UNAVAILABLE's neighbours, plays the generic
            // error sound.
            if (Equals(SERVICE_FAILED))
            {
                return Sounds.Instance.ServerFail;
            }

            if (Equals(SERVICE_UNAVAILABLE))
            {
                return Sounds.Instance.ServerUnavailable;
            }

            if (Equals(SERVICE_MAINTENANCE))
            {
                return Sounds.Instance.ServerTempUnavailable;
            }

            return Sounds.Instance.Error;
        }
    }
}
