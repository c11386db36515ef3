/*
 * Groups ControlPath constants into named public lists that CommonMethods exposes as shared static
 * state. The fields are neither readonly nor copied, so any code that adds or removes entries
 * changes the lists for every other user of them.
 */
using DraleDex.UIAutomation.Common.FocusTracking;
using DraleDex.UIAutomation.Common.Rendering;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;
using static DraleDex.Common.Constants;

namespace DraleDex.Common
{
    public static partial class CommonMethods
    {
        #region Common Control Paths/Names
        /// <summary>
        /// Elements are typed string? so that any ControlPath constant that is null can sit in a
        /// list unchanged.
        /// </summary>
        public static List<string?> CommonInstalledAppsControlPath = new List<string?>()
        {
            ControlPath.RootPath, ControlPath.DesktopPath, ControlPath.LVTMPath, ControlPath.TMPath
        };
        public static List<string?> CommonDialogControlPathV1 = new List<string?> // For LVTM 1.0 & MS WPS Writer
        {
            ControlPath.TMDialogV1Path, ControlPath.LVTMDialogV1Path, ControlPath.WPSWriterDialogAndMenuV1Path
        };
        public static List<string?> CommonDialogControlPath = new List<string?>() // For other apps
        {
            ControlPath.WidgetPath, ControlPath.MozillaVirtualWindowPath, ControlPath.WPSSheetDialogPath, ControlPath.WPSPresentationDialogPath
        };
        /// <summary>
        /// This list holds the same three entries as CommonControlNotCheckedPath, which are also
        /// the last three entries of CommonDialogControlPath.
        /// </summary>
        public static List<string?> CommonCloseDialogControlPath = new List<string?>() 
        {
            ControlPath.MozillaVirtualWindowPath, ControlPath.WPSSheetDialogPath, ControlPath.WPSPresentationDialogPath
        };
        /// <summary>
        /// Each of these three lists is a separate List instance, so changing one does not affect
        /// the others.
        /// </summary>
        public static List<string?> CommonControlNotCheckedPath = new List<string?>() 
        {
            ControlPath.MozillaVirtualWindowPath, ControlPath.WPSSheetDialogPath, ControlPath.WPSPresentationDialogPath
        };

        public static List<string?> CommonBrowserControlPath = new List<string?>()
        {
            ControlPath.OfficeAndGoogleDocsBrowserPaneContentPath, ControlPath.OfficeAndGoogleDocsBrowserPaneContentPathOldChrome, ControlPath.FirefoxDocumentContentPath
        };
        #endregion Common Control Names
    }
}
