// Stand-in for the host's plug-in SDK (Resto.Front.Api.UI, .Data.View, .Extensions): the cashier's dialogs.
using Resto.Front.Api.Data.View;
using System.Collections.Generic;

namespace Resto.Front.Api.Data.View
{
    public enum ButtonWidth
    {
        NARROW,
        WIDE
    }

    public enum InputDialogTypes
    {
        CardReader,
        NumberInput
    }

    /// <summary>Which input tabs an extended input dialog shows.</summary>
    public class ExtendedInputDialogSettings
    {
        public bool EnableCardSlider { get; set; }
        public bool EnableBarcode { get; set; }
        public string TabTitleBarcode { get; set; }
        public bool EnablePhone { get; set; }
        public string TabTitlePhone { get; set; }
    }
}

namespace Resto.Front.Api.UI
{
    /// <summary>Shows dialogs to the cashier; a cancelled input gives null, a cancelled chooser -1.</summary>
    public interface IViewManager
    {
        int ShowChooserPopup(string title, IReadOnlyList<string> buttons, int selectedIndex, ButtonWidth width);
        IInputDialogResult ShowInputDialog(string title, InputDialogTypes types);
        IInputDialogResult ShowExtendedInputDialog(string title, string hint, ExtendedInputDialogSettings settings);
        bool ShowYesNoPopup(string title, string message);
        bool? ShowYesNoCancelPopup(string title, string message);
        void ShowOkPopup(string title, string message);
        void ChangeProgressBarMessage(string message);
    }

    public interface IReceiptPrinter
    {
    }

    public interface IInputDialogResult
    {
    }

    public class CardInputDialogResult : IInputDialogResult
    {
        public CardInputDialogResult(string track2)
        {
            Track2 = track2;
        }

        public string Track2 { get; }
    }

    public class BarcodeInputDialogResult : IInputDialogResult
    {
        public BarcodeInputDialogResult(string barcode)
        {
            Barcode = barcode;
        }

        public string Barcode { get; }
    }

    public class NumberInputDialogResult : IInputDialogResult
    {
        public NumberInputDialogResult(int number)
        {
            Number = number;
        }

        public int Number { get; }
    }

    public class PhoneInputDialogResult : IInputDialogResult
    {
        public PhoneInputDialogResult(string phoneNumber)
        {
            PhoneNumber = phoneNumber;
        }

        public string PhoneNumber { get; }
    }
}

namespace Resto.Front.Api.Extensions
{
    using Resto.Front.Api.UI;

    public static class ViewManagerExtensions
    {
        public static void ShowErrorPopup(this IViewManager vm, string message)
        {
            vm.ShowOkPopup("Ошибка", message);
        }
    }
}
