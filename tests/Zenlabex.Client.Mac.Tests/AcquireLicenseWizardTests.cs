/*
 * Drives the licence wizard window in process. The constructor starts AcquireNewLicense on the
 * AppKit main thread and waits for its modal window. The tests then read the controller's
 * non-public outlets by reflection and click and fill fields through the main thread. Step and
 * Buttons sum up the wizard as the selected tab index and the Back, Next and Cancel enabled flags,
 * compared as tuples. Each test ends with Cancel, which must end the modal call with false, and
 * Dispose closes what is left open.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Xunit;
using static Zenlabex.Client.Mac.Tests.StandIns;

namespace Zenlabex.Client.Mac.Tests
{
    public class AcquireLicenseWizardTests : IClassFixture<StandIns>, IDisposable
    {
        private readonly StandIns standIns;
        private readonly Task<bool> result;
        private readonly NSWindow window;

        public AcquireLicenseWizardTests(StandIns standIns)
        {
            this.standIns = standIns;
            // The modal call blocks the main thread, so its result comes back through a
            // TaskCompletionSource, and an exception is passed on to whoever waits on it.
            var done = new TaskCompletionSource<bool>();
            App.BeginInvokeOnMainThread(() =>
            {
                try { done.SetResult(LicenseUtility.AcquireNewLicense("Test")); }
                catch (Exception ex) { done.SetException(ex); }
            });
            result = done.Task;
            // The constructor returns only once the wizard is the modal window, so outlets can be
            // read at once.
            window = WaitFor(() => App.ModalWindow);
        }

        /// <summary>
        /// Outlets are non-public instance properties of the window controller. A wrong name makes
        /// GetProperty return null, and GetValue then throws.
        /// </summary>
        private T Outlet<T>(string name) => OnMain(() => (T)window.WindowController.GetType()
            .GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window.WindowController));

        private int Step => OnMain(() => (int)Outlet<NSTabView>("TabView").IndexOf(Outlet<NSTabView>("TabView").Selected));

        /// <summary>
        /// On the first page this gives "False True True", since Back is off there.
        /// </summary>
        private string Buttons => OnMain(() => $"{Outlet<NSButton>("BtnBack").Enabled} {Outlet<NSButton>("BtnNext").Enabled} {Outlet<NSButton>("BtnCancel").Enabled}");

        private void Click(string button)
        {
            var control = Outlet<NSButton>(button);
            // The click is queued instead of run through OnMain, so a click that opens a modal
            // alert does not hold up the test thread. The empty OnMain round trip after it lets
            // the queued click run first.
            App.BeginInvokeOnMainThread(() => control.PerformClick(null));
            OnMain(() => 0);
        }

        private void Type(string key, string server)
        {
            var keyField = Outlet<NSTextField>("LoginDataKeyTextField");
            OnMain(() =>
            {
                Outlet<NSTextField>("LoginDataServerTextField").StringValue = server;
                keyField.StringValue = key;
                // Setting StringValue sends no change notice, so the delegate's Changed is called
                // by hand, as typing would.
                keyField.Delegate.Changed(NSNotification.FromName("NSControlTextDidChangeNotification", keyField));
                return 0;
            });
            // WaitFor needs a non-null reference, so any string marks that Next has become
            // enabled.
            WaitFor(() => Outlet<NSButton>("BtnNext").Enabled ? "fetched" : null);
        }

        private bool Cancel()
        {
            Click("BtnCancel");
            // The modal call must return within ten seconds of Cancel; its value is the wizard's
            // result.
            Assert.True(result.Wait(TimeSpan.FromSeconds(10)));
            return result.Result;
        }

        [Fact]
        public void StepsSetButtonsAndCancelReturnsFalse()
        {
            Assert.Equal("Lizenz anfordern", window.Title);
            // The welcome text must have its {0} placeholder filled in.
            Assert.DoesNotContain("{0}", Outlet<NSTextField>("WelcomeLabel").StringValue);
            Assert.Equal((0, "False True True"), (Step, Buttons));

            Click("BtnNext");
            Assert.Equal((1, "True True True"), (Step, Buttons));
            Click("BtnBack");
            Assert.Equal((0, "False True True"), (Step, Buttons));
            // Back is disabled on the first page, so clicking it again keeps step 0.
            Click("BtnBack");
            Assert.Equal(0, Step);

            Assert.False(Cancel());
        }

        [Theory]
        [InlineData("kein Server", "Lizenzserver-Adresse ist nicht gültig")]
        [InlineData(null, "Lizenz-Schlüssel ist unvollständig oder inkorrekt")]
        public void BadInputShowsErrorAndStays(string server, string message)
        {
            Click("BtnNext");
            // A null server means a malformed key at the working server address; otherwise a
            // well-formed GUID key goes to an address that is not valid.
            Type(server == null ? "1234-5678" : Guid.NewGuid().ToString(), server ?? standIns.ServerAddress);
            Click("BtnNext");

            Assert.Contains(message, AnswerAlert(window));
            Assert.Equal((1, "True True True"), (Step, Buttons));
            Assert.False(Cancel());
        }

        [Fact]
        public void DescriptionFetchedWhileTypingIsEmptyAndDisabledOnRefusal()
        {
            Click("BtnNext");
            var description = Outlet<NSTextField>("txtExternalDescription");
            // The field gets old text so the test can see it cleared when the server refuses the
            // key.
            OnMain(() => description.StringValue = "alt");

            Type(Guid.NewGuid().ToString(), standIns.ServerAddress);

            Assert.Equal((false, ""), OnMain(() => (description.Enabled, description.StringValue)));
            Assert.Equal("True True True", Buttons);
            Assert.False(Cancel());
        }

        [Fact]
        public void NextShowsRefusalOfTheServerAndStays()
        {
            Click("BtnNext");
            Type(Guid.NewGuid().ToString(), standIns.ServerAddress);
            Click("BtnNext");

            Assert.Contains("Der Lizenzserver lehnt die Anfrage ab", AnswerAlert(window));
            Assert.Equal((1, "True True True"), (Step, Buttons));
            Assert.False(Cancel());
        }

        [Fact]
        public void CommandVPastesIntoTheFieldBeingEdited()
        {
            Click("BtnNext");
            var key = Guid.NewGuid().ToString();
            var keyField = Outlet<NSTextField>("LoginDataKeyTextField");
            OnMain(() =>
            {
                NSPasteboard.GeneralPasteboard.ClearContents();
                NSPasteboard.GeneralPasteboard.SetStringForType(key, NSPasteboard.NSPasteboardTypeString);
                window.MakeFirstResponder(keyField);
                // Key code 9 is the V key; sent with Command through the application, it must
                // paste the pasteboard text into the field that has focus.
                App.SendEvent(NSEvent.KeyEvent(NSEventType.KeyDown, NSEventModifierMask.CommandKeyMask, 9));
                return 0;
            });

            Assert.Equal(key, OnMain(() => keyField.StringValue));
            Assert.False(Cancel());
        }

        public void Dispose()
        {
            // Closes up to five windows still modal, such as an alert left by a failed assertion,
            // and stops the modal session for each.
            for (var i = 0; i < 5 && OnMain(() => App.ModalWindow) is NSWindow open; i++)
            {
                OnMain(() => { open.Close(); App.StopModal(); return 0; });
            }
        }
    }
}
