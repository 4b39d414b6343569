/*
 * Task-side names for four ErrorCodes values; each constant equals the matching code there.
 */
namespace LandaLio
{
    public static class TaskErrors
    {
        public const int InvalidArgsPassed = -4;
        public const int InvalidPropertyName = -1022;
        public const int BadPropertyValue = -1096;
        public const int UnsupportedPropertyDefinition = -1101;
    }
}
