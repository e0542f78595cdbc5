/*
 * Message kinds with explicit values spaced by five, so their numbers do not depend on declaration
 * order.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Enums;

public enum MessageTypeEnum
{
    Error = 5,
    Warning = 10,
    Success = 15,
    Information = 20,
    Confirmation = 25
}
