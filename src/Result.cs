/*
 * Success-or-failure wrapper with optional data and a message. Result is the untyped form, built
 * on Result<object>. Implicit conversions let a method returning Result<T> return a bare T,
 * treated as success, or an untyped Result, whose data becomes default.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant;

public record Result : Result<object>
{
    public static Result Success() => new() { IsSuccess = true };

    public static Result<TValue> Success<TValue>(TValue value) => new(value) { IsSuccess = true };

    /// <summary>
    /// new hides the inherited Failure so that Result.Failure returns the untyped record.
    /// </summary>
    public static new Result Failure(string message) => new()
    {
        IsSuccess = false,
        Message = message
    };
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

    [JsonIgnore]
    public bool IsFailure => !IsSuccess;

    public string Message { get; init; }

    /// <summary>
    /// Converting a failed result to T quietly gives default rather than throwing.
    /// </summary>
    public static implicit operator T(Result<T> result) => result.Data;
    public static implicit operator Result<T>(T value) => new(value) { IsSuccess = true };

    public static implicit operator Result<T>(Result result) => new(default(T))
    {
        IsSuccess = result.IsSuccess,
        Message = result.Message
    };

    public static Result<T> Success(T data) => new(data) { IsSuccess = true };

    public static Result<T> Failure(string message) => new()
    {
        Data = default,
        IsSuccess = false,
        Message = message
    };

    public object GetData() => Data;
}
