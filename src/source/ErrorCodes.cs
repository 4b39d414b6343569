/*
 * Negative status codes for LandaLio failures: general, unknown command, missing, read-only or
 * unsupported field, and failed request.
 */
namespace LandaLio
{
    public enum ErrorCodes
    {
        ED_ERR_GENERAL_ERROR = -1,
        ED_ERR_COMMAND_NOT_FOUND = -4,
        ED_ERR_FIELD_DOES_NOT_EXIST = -1022,
        ED_ERR_FIELD_READ_ONLY = -1096,
        ED_ERR_FIELD_UNSUPPORTED = -1101,
        ED_ERR_REQUEST_FAILED = -1201
    }
}
