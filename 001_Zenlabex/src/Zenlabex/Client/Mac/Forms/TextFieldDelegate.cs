/*
 * Forwards events from one login text field to AcquireLicenseFormController. Beginning an edit
 * marks the field as active, each change triggers the description lookup, and a Command-modified
 * command the text view leaves unbound is routed to the controller's paste handling.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace Zenlabex.Client.Mac.Forms
{
    public class TextFieldDelegate : NSTextFieldDelegate
    {
        /// <summary>
        /// The field this delegate was created for, used to report which field is active.
        /// </summary>
        private readonly NSTextField textField;
        private readonly AcquireLicenseFormController controller;

        public TextFieldDelegate(NSTextField textField, AcquireLicenseFormController controller)
        {
            this.textField = textField;
            this.controller = controller;
        }

        public override void EditingBegan(NSNotification notification)
        {
            controller.OnStartEditing(textField);
        }

        public override void Changed(NSNotification notification)
        {
            // The returned task is not awaited; OnTextFieldChanged catches its own failures.
            controller.OnTextFieldChanged(notification);
        }

        public override bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector)
        {
            // The text view sends "noop:" for key combinations that have no binding.
            if (commandSelector.Name == "noop:")
            {
                var currentEvent = NSApplication.SharedApplication.CurrentEvent;
                if (currentEvent != null)
                {
                    if (control == textField)
                    {
                        controller.OnStartEditing(textField);
                    }

                    // Only device-independent modifier bits are kept, so the Command check ignores
                    // device-specific flags.
                    var modifiers = currentEvent.ModifierFlags & NSEventModifierMask.DeviceIndependentModifierFlagsMask;

                    // Paste
                    if ((modifiers & NSEventModifierMask.CommandKeyMask) != 0)
                    {
                        controller.KeyDown(currentEvent);
                        // Returning true marks the command as handled; every other command returns
                        // false and gets default handling.
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
