/*
 * Holds the state for one detected error in the overlay: its match, highlight color, on-screen
 * rectangle and whether its popup is open. Each setter raises a property change so bound views
 * update. The fix and ignore commands turn user actions into FixError and IgnoreError events
 * carrying the current Error, and whoever subscribes does the actual handling.
 */
using System;
using System.Windows.Input;
using DesktopErrorFinder.UIOverlay.Commands;
using DesktopErrorFinder.UIOverlay.Helpers;
using NLog;
using DesktopErrorFinder.Common.Models;

namespace DesktopErrorFinder.UIOverlay.ViewModels
{
    public class ErrorViewModel: ViewModelBase
    {
        /// <summary>
        /// Raised with the current Error and the chosen replacement text, only when the fix command
        /// receives a string parameter.
        /// </summary>
        public event Action<CoreMatch, string> FixError;
        /// <summary>
        /// Raised with the current Error when the ignore command runs, whatever parameter it
        /// receives.
        /// </summary>
        public event Action<CoreMatch> IgnoreError;
        private string _errorColor;
        private CoreMatch _error;
        private double _xCord;
        private double _yCord;
        private double _width;
        private double _height;
        private bool _isOpen;
        private ICommand _onFixSuggestion;
        private ICommand _onIgnoreSuggestion;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public string ErrorColor
        {
            get => _errorColor;
            set
            {
                _errorColor = value;
                OnPropertyChanged(nameof(ErrorColor));
            }
        }
        public string IconMute => IconHelper.IconMute;
        public CoreMatch Error { 
            get => _error; 
            set
            {
                _error= value;
                OnPropertyChanged(nameof(Error));
            }
        }
        public double XCord
        {
            get => _xCord;
            set
            {
                _xCord = value;
                OnPropertyChanged(nameof(XCord));
            }
        }
        public double YCord
        {
            get => _yCord;
            set
            {
                _yCord = value;
                OnPropertyChanged(nameof(YCord));
            }
        }
        public double Width
        {
            get => _width;
            set
            {
                _width = value;
                OnPropertyChanged(nameof(Width));
            }
        }
        public double Height
        {
            get => _height;
            set
            {
                _height = value;
                OnPropertyChanged(nameof(Height));
            }
        }
        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                _isOpen = value;
                OnPropertyChanged(nameof(IsOpen));
            }
        }
        /// <summary>
        /// Both commands are created on first access and cached in their fields, so repeated reads
        /// of the property return the same instance.
        /// </summary>
        public ICommand OnFixSuggestion => _onFixSuggestion ?? (_onFixSuggestion = new ParameterCommandHandler(FixSuggestion));
        public ICommand OnIgnoreSuggestion => _onIgnoreSuggestion ?? (_onIgnoreSuggestion = new ParameterCommandHandler(IgnoreSuggestion));
        
        private void FixSuggestion(object obj)
        {
            try
            {
                // A null or non-string parameter is dropped silently, and no event fires.
                if (obj != null && obj is string text)
                {
                    // Error is read at invocation time, so the event carries whichever match is
                    // assigned then, which may be null.
                    FixError?.Invoke(Error, text);
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown by FixError subscribers end up here and are logged rather than
                // propagated to the command's caller.
                Logger.Error(e, "Cant Fix Suggestion error");
            }
        }

        private void IgnoreSuggestion(object obj)
        {
            try
            {
                IgnoreError?.Invoke(Error);
            }
            catch (Exception e)
            {
                // As with fixing, exceptions from IgnoreError subscribers are logged and
                // swallowed.
                Logger.Error(e, "Can not Ignore Suggestion error");
            }
        }
    }
}
