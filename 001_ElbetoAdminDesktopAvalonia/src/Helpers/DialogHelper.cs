/*
 * Shows a message box whose icon follows the message type.
 */
using Elbeto.Admin.Desktop.Avalonia.Enums;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;

namespace Elbeto.Admin.Desktop.Avalonia.Helpers;

public static class DialogHelper
{
    /// <summary>Waits delayMilliseconds, then shows the box until the user closes it.</summary>
    public static async Task DisplayMessage(string message, string title, MessageTypeEnum messageType, int delayMilliseconds = 0)
    {
        if (delayMilliseconds > 0) await Task.Delay(delayMilliseconds);

        var icon = messageType switch
        {
            MessageTypeEnum.Error => Icon.Error,
            MessageTypeEnum.Warning => Icon.Warning,
            MessageTypeEnum.Success => Icon.Success,
            MessageTypeEnum.Confirmation => Icon.Question,
            _ => Icon.Info
        };
        await MessageBoxManager.GetMessageBoxStandard(title, message, ButtonEnum.Ok, icon).ShowAsync();
    }
}
