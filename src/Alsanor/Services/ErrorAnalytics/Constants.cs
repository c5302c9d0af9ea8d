/*
 * Holds shared constants: a metadata key prefix, an overflow-error key built from it
 * ("__SDK_EA_overflow_error"), two integer size limits and a key name for serialized objects.
 */
namespace Alsanor.Services.ErrorAnalytics
{
    public static class Constants
    {
        public const string MetaPrefix = "__SDK_EA_";
        public const string MetaKeyOverflowError = Constants.MetaPrefix + "overflow_error";
        public const int MaxMetaDataSize = 1500;
        public const int MaxParseableExceptionLogSize = 200;
        public const string UserMetaDataObjectsKey = "SerializedObjects";
    }
}
