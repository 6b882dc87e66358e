namespace Proxy.Identity.PIMInterfaceLib
{
    /// <summary>The outcome of a directory call: the data, or an error code and message (Retryable when trying again may succeed).</summary>
    public class ApiResult<T>
    {
        public bool Success { get; set; }
        public T Data { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public bool Retryable { get; set; }

        public static ApiResult<T> Ok(T data) => new ApiResult<T> { Success = true, Data = data };
        public static ApiResult<T> Fail(string code, string message) => new ApiResult<T> { ErrorCode = code, ErrorMessage = message };
    }

    /// <summary>A user of the directory: names, guest state and the security groups it belongs to.</summary>
    public class DirectoryUserInfo
    {
        public string UserName { get; set; }
        public string UserPrincipalName { get; set; }
        public string EmailAddress { get; set; }
        public string ObjectId { get; set; }
        /// <summary>"Member" or "Guest".</summary>
        public string UserType { get; set; }
        /// <summary>A guest's invitation state: "PendingAcceptance" or "Accepted"; null for members.</summary>
        public string ExternalUserState { get; set; }
        public System.DateTime? ExternalUserStateChangeDateTime { get; set; }
        public string[] Groups { get; set; }
    }
}
