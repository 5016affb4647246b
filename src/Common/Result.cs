namespace galnevex.Services.Responses
{
    /// <summary>
    /// Outcome of a service call: Ok tells success, Message carries the text for the user.
    /// </summary>
    public class Result
    {
        public Result() { }

        public Result(bool ok, string msg)
        {
            Ok = ok;
            Message = msg;
        }

        public bool Ok { get; set; }
        public string Message { get; set; }

        public static Result FromOk() => new Result(true, "");
        public static Result FromOk(string message) => new Result(true, message);
        public static Result<T> FromOk<T>(T value) => Result<T>.FromOk(value);
        public static Result FromError() => new Result(false, "");
        public static Result FromError(string message) => new Result(false, message);
    }

    /// <summary>
    /// A Result that also carries the value produced on success.
    /// </summary>
    public class Result<T> : Result
    {
        public Result() { }

        public Result(bool ok, string msg, T value) : base(ok, msg)
        {
            Value = value;
        }

        public T Value { get; set; }

        public static Result<T> FromOk(T value) => new Result<T>(true, "", value);
        public static Result<T> FromOk(string message, T value) => new Result<T>(true, message, value);
        public static new Result<T> FromError() => new Result<T>(false, "", default(T));
        public static new Result<T> FromError(string message) => new Result<T>(false, message, default(T));
    }
}
