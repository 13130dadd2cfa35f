// Stands in for the IXLANO backend web service: the code numbers it answers with in the envelope's
// "code" field. They are the app's IXLANO.Common.ResponseCode and APICodes values (Enums.cs).
namespace BackendStandIn
{
    public static class Codes
    {
        // ResponseCode (sign-in)
        public const int success = 200;
        public const int errorCode = 202;
        public const int notAuthorizedCode = 203;
        public const int accountInactiveCode = 205;
        public const int accountNotVerifiedCode = 206;

        // APICodes (feedback, analytics and anything else)
        public const int OK = 200;
        public const int BAD_REQUEST = 202;
        public const int NOT_FOUND = 204;
        public const int UNPROCESSABLE_ENTITIES = 205;
        public const int INTERNAL_SERVER_ERROR = 500;
    }
}
