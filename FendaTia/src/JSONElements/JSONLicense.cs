/*
 * License records as they arrive over JSON, with dates and statuses held as strings. The status
 * checks compare LIC_STATUS with fixed words. The expiry checks parse LIC_EXPIRATION_DATE with the
 * exact pattern "yyyy-MM-dd HH:mm" in the invariant culture and measure it against midnight of the
 * current local day. JSONLicenseInfo carries just the three identifiers, and getBasicInfo produces
 * one from a full license.
 */
using FendaTia.Licenses;

namespace FendaTia.JSONElements
{
    /// <summary>
    /// Per-bundle totals of assigned, activated and free licenses, as integers.
    /// </summary>
    public class JSONBundleInfo
    {
        public string CARD_SERIAL_NUMBER { get; set; }
        public string PRODUCT_CODE { get; set; }
        public string LIC_TYPE_NAME { get; set; }
        public int ASSIGNED { get; set; }
        public int ACTIVATED { get; set; }
        public int FREE { get; set; }
        public string IS_RENEWAL { get; set; }
    }
    public class JSONLicense
    {
        /// <summary>
        /// Equal to 30 × 86,400 seconds. isGoingToExpireSoon compares it with TotalSeconds.
        /// </summary>
        public const int EXPIRING_SOON_DELTA_IN_SECONDS = 2592000; // 30 days

        /// <summary>
        /// isFree and isValid compare these ignoring case. canBeRemoved uses a case-sensitive
        /// Equals, so a status of "assigned" is valid but cannot be removed.
        /// </summary>
        private const string FREE_LICENSE = "FREE";
        private const string ASSIGNED_LICENSE = "ASSIGNED";
        private const string ACTIVE_LICENSE = "ACTIVE";

        public string LIC_TYPE_NAME { get; set; }
        public string LIC_UID { get; set; }
        public string LIC_TYPE_ID { get; set; }
        public string LIC_STATUS { get; set; }
        public string PR_ID { get; set; }
        public string LIC_ASSIGNMENT_DATE { get; set; }
        public string LIC_EXPIRATION_DATE { get; set; }
        public string LIC_ACTIVATION_DATE { get; set; }
        public string DEVICE_UID { get; set; }
        public string DEVICE_SERVICE { get; set; }
        public string CHANNEL_ID { get; set; }
        public string ORIGIN { get; set; }
        public string PRODUCTION_TIMESTAMP { get; set; }
        public string ACTIVATION_TIMESTAMP { get; set; }
        public string IS_RENEWAL { get; set; }
        public string ATTR_TYPE { get; set; }

        public override string ToString()
        {
            return "License " + this.LIC_TYPE_NAME + 
                    " UID " + this.LIC_UID + 
                    " Device UID " + this.DEVICE_UID +
                    " Channel ID " + this.CHANNEL_ID +
                    " ASSIGNED: " + this.LIC_ASSIGNMENT_DATE +
                    " ACTIVATED: " + this.LIC_ACTIVATION_DATE +
                    " EXPIRATION: " + this.LIC_EXPIRATION_DATE +
                    " STATUS: " + this.LIC_STATUS;
        }

        /// <summary>
        /// LIC_STATUS must not be null, since Equals is called on it.
        /// </summary>
        public bool isFree()
        {
            var ret = this.LIC_STATUS.Equals(FREE_LICENSE, System.StringComparison.CurrentCultureIgnoreCase);
            return ret;
        }

        /// <summary>
        /// An empty date shows as "---". A null date throws, because Length is read on it.
        /// </summary>
        public string getExpirationDateForDisplay()
        {
            //DATE FORMAT: 2022-10-22 23:59
            string ret = this.LIC_EXPIRATION_DATE;
            if (ret.Length == 0)
                ret = "---";
            return ret;
        }

        /// <summary>
        /// Valid means ASSIGNED or ACTIVE in any letter case. FREE and any other value are not
        /// valid.
        /// </summary>
        public bool isValid()
        {
            var ret = this.LIC_STATUS.Equals(ASSIGNED_LICENSE, System.StringComparison.CurrentCultureIgnoreCase) ||
                this.LIC_STATUS.Equals(ACTIVE_LICENSE, System.StringComparison.CurrentCultureIgnoreCase);

            return ret;
        }

        public JSONLicenseInfo getBasicInfo()
        {
            return new JSONLicenseInfo
            {
                CHANNEL_ID = this.CHANNEL_ID,
                DEVICE_UID = this.DEVICE_UID,
                LIC_UID = this.LIC_UID
            };
        }

        /// <summary>
        /// CHANNEL_ID, IS_RENEWAL and ATTR_TYPE are not copied and stay null in the new instance.
        /// </summary>
        public static JSONLicense CopyFrom(JSONLicense l)
        {
            return new JSONLicense()
            {
                LIC_TYPE_NAME = l.LIC_TYPE_NAME,
                LIC_UID = l.LIC_UID,
                LIC_TYPE_ID = l.LIC_TYPE_ID,
                LIC_STATUS = l.LIC_STATUS,
                PR_ID = l.PR_ID,
                LIC_ASSIGNMENT_DATE = l.LIC_ASSIGNMENT_DATE,
                LIC_EXPIRATION_DATE = l.LIC_EXPIRATION_DATE,
                LIC_ACTIVATION_DATE = l.LIC_ACTIVATION_DATE,
                DEVICE_UID = l.DEVICE_UID,
                DEVICE_SERVICE = l.DEVICE_SERVICE,
                ORIGIN = l.ORIGIN,
                PRODUCTION_TIMESTAMP = l.PRODUCTION_TIMESTAMP,
                ACTIVATION_TIMESTAMP = l.ACTIVATION_TIMESTAMP
            };
        }

        /// <summary>
        /// Returns false for an empty date and throws FormatException for any other layout. The
        /// span starts from today's midnight, not from the current time. Example: an expiry 10 days
        /// ahead at 23:59 gives 864,000 + 86,340 = 950,340 s, which is below 2,592,000, so the
        /// result is true. A date already past gives a negative span and is also true.
        /// </summary>
        internal bool isGoingToExpireSoon()
        {
            //DATE FORMAT: 2022-10-22 23:59
            var today = System.DateTime.Today;

            if (LIC_EXPIRATION_DATE.Length == 0)
                return false;

            System.DateTime date = System.DateTime.ParseExact(LIC_EXPIRATION_DATE, "yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            //calc time difference
            System.TimeSpan span = date.Subtract(today);
            var ret = span.TotalSeconds < EXPIRING_SOON_DELTA_IN_SECONDS;
            return ret;
        }

        /// <summary>
        /// Expired means at or before today's midnight. An expiry of today 00:00 gives 0 s, which
        /// is expired. Today 23:59 gives +86,340 s, which is not.
        /// </summary>
        internal bool isExpired()
        {
            if (LIC_EXPIRATION_DATE.Length == 0)
                return false;

            System.DateTime date = System.DateTime.ParseExact(LIC_EXPIRATION_DATE, "yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            var today = System.DateTime.Today;
            //calc time difference
            return date.Subtract(today).TotalSeconds <=0 ;
        }

        internal bool isRenewal()
        {
            // Only the exact string "1" counts. A null or any other value gives false.
            return IS_RENEWAL == "1";
        }

        /// <summary>
        /// The non-short-circuit &amp; evaluates both sides. The result is true only when
        /// LIC_STATUS is exactly "ASSIGNED" in upper case, because that match already makes isValid
        /// true.
        /// </summary>
        internal bool canBeRemoved()
        {
            var ret = isValid()
                & LIC_STATUS.Equals(ASSIGNED_LICENSE);

            return ret;
        }


        /// <summary>
        /// Each of the five date fields is rewritten only when it is non-null and non-empty.
        /// isExpired and isGoingToExpireSoon still parse LIC_EXPIRATION_DATE only in the
        /// "yyyy-MM-dd HH:mm" layout.
        /// </summary>
        internal void convertDatesToLocalTime()
        {
            if (LIC_ACTIVATION_DATE != null && LIC_ACTIVATION_DATE != string.Empty)
                LIC_ACTIVATION_DATE = LicenseManager.convertToLocalTime(LIC_ACTIVATION_DATE);

            if (LIC_ASSIGNMENT_DATE != null && LIC_ASSIGNMENT_DATE != string.Empty)
                LIC_ASSIGNMENT_DATE = LicenseManager.convertToLocalTime(LIC_ASSIGNMENT_DATE);

            if (LIC_EXPIRATION_DATE != null && LIC_EXPIRATION_DATE != string.Empty)
                LIC_EXPIRATION_DATE = LicenseManager.convertToLocalTime(LIC_EXPIRATION_DATE);

            if (ACTIVATION_TIMESTAMP != null && ACTIVATION_TIMESTAMP != string.Empty)
                ACTIVATION_TIMESTAMP = LicenseManager.convertToLocalTime(ACTIVATION_TIMESTAMP);

            if (PRODUCTION_TIMESTAMP != null && PRODUCTION_TIMESTAMP != string.Empty)
                PRODUCTION_TIMESTAMP = LicenseManager.convertToLocalTime(PRODUCTION_TIMESTAMP);

        }
    }

    /// <summary>
    /// Identifies a license by its UID and by the device and channel it is bound to.
    /// </summary>
    public class JSONLicenseInfo : JSONElement
    {
        public string LIC_UID { get; set; }
        public string DEVICE_UID { get; set; }
        public string CHANNEL_ID { get; set; }
        public static JSONLicenseInfo CopyFrom(JSONLicenseInfo l)
        {
            return new JSONLicenseInfo()
            {
                LIC_UID = l.LIC_UID,
                DEVICE_UID = l.DEVICE_UID,
                CHANNEL_ID= l.CHANNEL_ID
            };
        }
    }
}
