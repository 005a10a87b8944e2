/*
 * Represents an operation's outcome: either an error flag with a message and optional code, or a
 * success carrying an optional string value.
 */
namespace CustomerPortal.Models
{
    public class Result
    {
        /// <summary>
        /// Shared success instance: not an error, with no message, code or value.
        /// </summary>
        public static Result Ok = new Result(false, null, null);

        public Result() { }

        public Result(bool isError, string errorMessage, int? errorCode)
        {
            this.IsError = isError;
            this.ErrorMessage = errorMessage;
            this.ErrorCode = errorCode;
            this.Value = null;
        }

        /// <summary>
        /// Success carrying a value. The error fields are cleared.
        /// </summary>
        public Result(string value)
        {
            this.IsError = false;
            this.ErrorMessage = null;
            this.ErrorCode = null;
            this.Value = value;
        }

        public bool IsError { get; set; }
        public string ErrorMessage { get; set; }
        public int? ErrorCode { get; set; }
        public string Value { get; set; }
    }
}
