/*
 * Carries a title and message for an information dialog request.
 */
namespace Dorbeza.Client.Linux.MvvmMessages;

public record InformationDialogMessage(string Title, string Message);
