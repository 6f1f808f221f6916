/*
 * Holds the product version and build metadata as public static fields read by Info; they are not
 * readonly, so any code can reassign them.
 */
using System;

namespace ProductVersion
{
    public class Version
    {
        public static int PRODUCT_VERSION_MAJOR = 1;
        /// <summary>
        /// Each number has a separate string twin, and nothing links the two, so an edit to one
        /// must be matched in the other.
        /// </summary>
        public static string PRODUCT_VERSION_MAJOR_STR = "1";
        public static int PRODUCT_VERSION_MINOR = 2;
        public static string PRODUCT_VERSION_MINOR_STR = "2";
        public static int PRODUCT_VERSION_RELEASE = 0;
        public static string PRODUCT_VERSION_RELEASE_STR = "0";
        public static int PRODUCT_VERSION_PATCH = 17;
        public static string PRODUCT_VERSION_PATCH_STR = "17";
        /// <summary>
        /// This and the strings below end with a NUL character, which getHash, getBuildDate and
        /// getBuildHost return along with the text.
        /// </summary>
        public static string PRODUCT_VERSION_STRING = "1.2.0.17\0";
        public static string PRODUCT_VERSION_HASH_STRING = "f37e2c3dd46953e1f00c19f5cbb040d1e311d2c9\0";
        public static string PRODUCT_VERSION_BUILD_DATE_STRING = "2020-10-21 07:36:05 (UTC)\0";
        public static string PRODUCT_VERSION_BUILD_HOST_STRING = "buildhost.example\0";
        public static string PRIVATE_BUILD_STRING="Build of 2020-10-21 07:36:05 (UTC) on buildhost.example\0";
        public static string COMPANY_NAME_STRING="BRAVOZA B.V.\0";
        public static string COPYRIGHT_STRING="Copyright © 1993 - 2013 BRAVOZA B.V.\0";
        public static string TRADEMARK_STRING="\0";
    }
}
