using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace TelsaRa
{
    /// <summary>
    /// Answer of a TelsaRa service: a value or an error.
    /// </summary>
    public class Result<T, E>
    {
        public bool IsSuccess { get; }
        public T Value { get; }
        public E Error { get; }

        /// <summary>
        /// The constructor is private so that only Success and Failure build instances. IsSuccess
        /// tells which of Value and Error is meaningful; the other holds its default.
        /// </summary>
        private Result(bool isSuccess, T value, E error)
        {
            IsSuccess = isSuccess;
            Value = value;
            Error = error;
        }

        public static Result<T, E> Success(T value) => new Result<T, E>(true, value, default);
        public static Result<T, E> Failure(E error) => new Result<T, E>(false, default, error);

        /// <summary>
        /// These conversions let a service return a plain value or an error and have it wrapped
        /// automatically.
        /// </summary>
        public static implicit operator Result<T, E>(T value) => Success(value);
        public static implicit operator Result<T, E>(E error) => Failure(error);
    }

    /// <summary>
    /// Error of a TelsaRa service, with the HTTP status it is answered with.
    /// </summary>
    public class AppErrors
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }

        public static AppErrors NotFound(string message) => new AppErrors { StatusCode = StatusCodes.Status404NotFound, Message = message };
        public static AppErrors Forbidden(string message) => new AppErrors { StatusCode = StatusCodes.Status403Forbidden, Message = message };
    }

    /// <summary>
    /// Turns the Result an action returns into 200 with its value, or the error's status.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class TranslateResultToActionResultAttribute : ResultFilterAttribute
    {
        public override void OnResultExecuting(ResultExecutingContext context)
        {
            // Only an ObjectResult carrying a Result<,> is rewritten; anything else passes through
            // unchanged. Reflection is used because T and E are not known here.
            if (context.Result is ObjectResult objectResult && objectResult.Value != null)
            {
                Type type = objectResult.Value.GetType();
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Result<,>))
                {
                    bool isSuccess = (bool)type.GetProperty("IsSuccess").GetValue(objectResult.Value);
                    if (isSuccess)
                    {
                        context.Result = new OkObjectResult(type.GetProperty("Value").GetValue(objectResult.Value));
                    }
                    else
                    {
                        // If the Error is null or not an AppErrors, the answer is 500 with a null
                        // Message.
                        AppErrors error = type.GetProperty("Error").GetValue(objectResult.Value) as AppErrors;
                        context.Result = new ObjectResult(new { error?.Message }) { StatusCode = error?.StatusCode ?? StatusCodes.Status500InternalServerError };
                    }
                }
            }
            base.OnResultExecuting(context);
        }
    }

    public class ApiResponse<T>
    {
        public bool Success { get; } = true;
        public T Data { get; }

        public ApiResponse(T data)
        {
            Data = data;
        }
    }

    public class ApiErrorResponse<T>
    {
        public bool Success { get; } = false;
        public T Error { get; }

        public ApiErrorResponse(T error)
        {
            Error = error;
        }
    }
}
