/*
 * Mutable data object for one application upgrade: a numeric version code and name, an optional
 * release date, an optional stable flag, a path and an integer Muv, each set and returned
 * unchanged without validation.
 */
namespace RenlaDex.upgrade
{
    public class UpgradeInfo
    {
        /// <summary>
        /// Until assigned, versionCode reads as 0 and versionName as null.
        /// </summary>
        private int versionCode;
        private string versionName;

        public int VersionCode
        {
            get
            {
                return this.versionCode;
            }
            set
            {
                this.versionCode = value;
            }
        }

        public string VersionName
        {
            get
            {
                return this.versionName;
            }
            set
            {
                this.versionName = value;
            }
        }

        /// <summary>
        /// Nullable, so an unassigned release date reads as null rather than DateTime.MinValue.
        /// </summary>
        private System.DateTime? releaseDate;

        public System.DateTime? ReleaseDate
        {
            get
            {
                return this.releaseDate;
            }
            set
            {
                this.releaseDate = value;
            }
        }

        byte? stableFlag;
        /// <summary>
        /// This property is private, so code outside this class cannot read or set the stable flag.
        /// </summary>
        private byte? StableFlag
        {
            get
            {
                return this.stableFlag;
            }
            set
            {
                this.stableFlag = value;
            }
        }

        string appPath;
        public string AppPath
        {
            get
            {
                return this.appPath;
            }
            set
            {
                this.appPath = value;
            }
        }

        int muv;
        public int Muv
        {
            get
            {
                return this.muv;
            }
            set
            {
                this.muv = value;
            }
        }


    }
}
