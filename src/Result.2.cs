/*
 * Success and failure wrappers: Result<T> carries data, a success flag and a message, and Result
 * is the object-typed form with factory methods. Implicit conversions wrap a plain value as data,
 * turn an untyped Result into a typed one by copying its flag and message and dropping data, and
 * unwrap a Result<T> to its data.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant;

public record Result : Result<object>
{
    public static Result Success()
    {
        return new Result { IsSuccess = true };
    }

    public static Result<TValue> Success<TValue>(TValue value)
    {
        return new Result<TValue>(value) { IsSuccess = true };
    }

    public static Result Failure(string message)
    {
        return new Result { IsSuccess = false, Message = message };
    }
}

public record Result<T> : IResult
{
    public Result()
    {
    }

    public Result(T data)
    {
        Data = data;
    }

    public T Data { get; init; }

    public bool IsSuccess { get; init; }

    /// <summary>
    /// Derived from IsSuccess and left out of JSON, so only IsSuccess is serialized.
    /// </summary>
    [JsonIgnore]
    public bool IsFailure => !IsSuccess;

    public string Message { get; init; }

    /// <summary>
    /// Unwrapping a failure gives Data's default, such as null or 0; unwrapping a null result
    /// throws NullReferenceException.
    /// </summary>
    public static implicit operator T(Result<T> result)
    {
        return result.Data;
    }

    /// <summary>
    /// A value converted this way has IsSuccess false, unlike Success(value), which sets it true.
    /// </summary>
    public static implicit operator Result<T>(T value)
    {
        return new Result<T>(value);
    }

    public static implicit operator Result<T>(Result result)
    {
        return new Result<T> { IsSuccess = result.IsSuccess, Message = result.Message };
    }

    public static Result<T> Success(T data)
    {
        return new Result<T>(data) { IsSuccess = true };
    }

    public static Result<T> Failure(string message)
    {
        return new Result<T> { Data = default, IsSuccess = false, Message = message };
    }

    /// <summary>
    /// Returns Data boxed as object, so callers that don't know T can still read it.
    /// </summary>
    public object GetData()
    {
        return Data;
    }
}
