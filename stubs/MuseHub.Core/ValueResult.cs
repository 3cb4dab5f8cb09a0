// Stand-in for the core downloader library, which cannot be had here: result types.
namespace MuseHub.Core;

public enum CoreResult
{
    Ok,
    Failure
}

/// <summary>
/// Success, or failure with an error message.
/// </summary>
public readonly struct ValueResult
{
    private ValueResult(bool isFailure, string? error)
    {
        IsFailure = isFailure;
        Error = error;
    }

    public bool IsFailure { get; }
    public bool IsSuccess => !IsFailure;
    public string? Error { get; }

    public static ValueResult Success() => new(false, null);
    public static ValueResult Failure(string? error) => new(true, error);
}

/// <summary>
/// A value, or failure with an error message.
/// </summary>
public readonly struct ValueResult<T>
{
    private ValueResult(bool isFailure, T value, string? error)
    {
        IsFailure = isFailure;
        Value = value;
        Error = error;
    }

    public bool IsFailure { get; }
    public bool IsSuccess => !IsFailure;
    public T Value { get; }
    public string? Error { get; }

    public static ValueResult<T> Success(T value) => new(false, value, null);
    public static ValueResult<T> Failure(string? error) => new(true, default!, error);

    public static implicit operator ValueResult<T>(T value) => Success(value);

    public static implicit operator ValueResult(ValueResult<T> result)
        => result.IsFailure ? ValueResult.Failure(result.Error) : ValueResult.Success();
}

/// <summary>
/// A value, or failure with a reason of type <typeparamref name="E"/> and an optional message or exception.
/// </summary>
public readonly struct ValueResult<T, E> where E : struct, Enum
{
    private ValueResult(bool isFailure, T value, E reason, string? error, Exception? exception)
    {
        IsFailure = isFailure;
        Value = value;
        Reason = reason;
        Error = error;
        Exception = exception;
    }

    public bool IsFailure { get; }
    public bool IsSuccess => !IsFailure;
    public T Value { get; }
    public E Reason { get; }
    public string? Error { get; }
    public Exception? Exception { get; }

    public static ValueResult<T, E> Success(T value) => new(false, value, default, null, null);
    public static ValueResult<T, E> Failure(E reason, string? error) => new(true, default!, reason, error, null);
    public static ValueResult<T, E> Failure(E reason, Exception exception) => new(true, default!, reason, exception.Message, exception);

    public static implicit operator ValueResult<T, E>(T value) => Success(value);

    /// <summary>
    /// Keeps the message; a failure without one carries the reason's name instead.
    /// </summary>
    public static explicit operator ValueResult<T>(ValueResult<T, E> result)
        => result.IsFailure
            ? ValueResult<T>.Failure(string.IsNullOrEmpty(result.Error) ? result.Reason.ToString() : result.Error)
            : ValueResult<T>.Success(result.Value);
}
