/*
 * Exercises ViewModel and DelegateCommand without a WPF window. A small PersonViewModel subclass
 * exposes the protected RaisePropertyChanged, RaiseRequestCloseEvent and Dispose(bool) members so
 * the tests can observe them. A stricter subclass switches on exceptions for unknown property
 * names. The command tests call both through the ICommand interface and through the typed class.
 */
using System;
using System.Windows.Input;
using CALBETOR.UtilitiesLibrary.MVVM;
using Xunit;

namespace CALBETOR.UtilitiesLibrary.Tests.MVVM
{
    /// <summary>
    /// ViewModel and DelegateCommand without WPF.
    /// </summary>
    public class UtilitiesMVVMTests
    {
        private class PersonViewModel : ViewModel
        {
            private string m_Name;

            public bool DisposedFromDispose { get; private set; }

            public string Name
            {
                get { return m_Name; }
                set
                {
                    m_Name = value;
                    RaisePropertyChanged("Name");
                }
            }

            public void Close()
            {
                RaiseRequestCloseEvent();
            }

            /// <summary>
            /// Records the flag instead of releasing anything, so the test can check that the
            /// public Dispose passes true.
            /// </summary>
            protected override void Dispose(bool iAmBeingCalledFromDisposeAndNotFinalize)
            {
                DisposedFromDispose = iAmBeingCalledFromDisposeAndNotFinalize;
            }
        }

        private class StrictPersonViewModel : PersonViewModel
        {
            /// <summary>
            /// Returning true makes VerifyPropertyName throw for an unknown name. The base model,
            /// as the first test shows, lets such a name pass without an exception.
            /// </summary>
            protected override bool ThrowOnInvalidPropertyName { get { return true; } }
        }

        [Fact]
        public void ViewModel_NotifiesRequestsCloseChecksNamesAndDisposes()
        {
            PersonViewModel person = new PersonViewModel();
            string changed = null;
            bool closeRequested = false;
            person.PropertyChanged += (s, e) => changed = e.PropertyName;
            person.RequestCloseEvent += (s, e) => closeRequested = true;

            person.Name = "Ada";
            person.Close();
            person.VerifyPropertyName("Name");
            // On the default model an unknown name must not throw, so this line passes as long as
            // no exception escapes.
            person.VerifyPropertyName("NoSuchProperty");
            person.Dispose();

            Assert.Equal("Name", changed);
            Assert.True(closeRequested);
            Assert.True(person.DisposedFromDispose);
        }

        [Fact]
        public void VerifyPropertyName_ThrowsForUnknownNameWhenAsked()
        {
            StrictPersonViewModel person = new StrictPersonViewModel();

            person.VerifyPropertyName("Name");
            // Assert.Throws<Exception> requires exactly System.Exception, not a subclass, and the
            // message must name the rejected property.
            Exception error = Assert.Throws<Exception>(() => person.VerifyPropertyName("NoSuchProperty"));
            Assert.Contains("NoSuchProperty", error.Message);
        }

        [Fact]
        public void DelegateCommand_ExecutesAndAsksCanExecute()
        {
            object executed = null;
            ICommand always = new DelegateCommand(o => executed = o);
            // CanExecute is true only for the string "yes".
            ICommand guarded = new DelegateCommand(o => { }, o => "yes".Equals(o));
            int typedExecuted = 0;
            DelegateCommand<int> typed = new DelegateCommand<int>(i => typedExecuted = i, i => i > 0);

            always.Execute("go");
            typed.Execute(4);

            Assert.Equal("go", executed);
            // Without a canExecute delegate, CanExecute is expected to be true for any parameter,
            // here null.
            Assert.True(always.CanExecute(null));
            Assert.True(guarded.CanExecute("yes"));
            Assert.False(guarded.CanExecute("no"));
            Assert.Equal(4, typedExecuted);
            Assert.True(typed.CanExecute(1));
            // The cast calls the ICommand.CanExecute(object) form, so the boxed -1 must reach the
            // typed predicate i > 0 and give false.
            Assert.False(((ICommand)typed).CanExecute(-1));
        }

        [Fact]
        public void DelegateCommand_RejectsNullExecute()
        {
            // The execute delegate is required, and the typed overload rejects a null execute even
            // when a predicate is given.
            Assert.Throws<ArgumentNullException>(() => new DelegateCommand(null));
            Assert.Throws<ArgumentNullException>(() => new DelegateCommand<int>(null, i => true));
        }
    }
}
