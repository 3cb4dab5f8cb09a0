/*
 * Turns a GraphQL client result into displayable error info. A cancellation carries no message and
 * sets the flag, while a connection failure gets localized text.
 */
using Dorbeza.Services;
using MuseHub.Core;

namespace Dorbeza.Client.Linux.Models;

public readonly record struct ErrorInfo(string? Message, bool IsCanceled = false)
{
    public string? Message { get; } = Message;
    public bool IsCanceled { get; } = IsCanceled;

    public static ErrorInfo FromGraphQLResult<T>(ValueResult<T, GraphQLClientError> result)
    {
        switch (result.Reason)
        {
            case GraphQLClientError.Canceled:
                return new ErrorInfo(Message: null, IsCanceled: true);
            case GraphQLClientError.HttpConnection:
                return new ErrorInfo(L.Localized("httpConnectionError"));
            default:
                // Other reasons use the result's own error text, falling back to the error of the
                // base ValueResult view when that text is empty.
                return new ErrorInfo(!string.IsNullOrEmpty(result.Error) ? result.Error : ((ValueResult<T>)result).Error);
        }
    }
}
