/*
 * Process-wide static switches, mutable by any code; IsGalvavio and UseAmplitudeDevInstance lack
 * initializers and so start false like the rest.
 */
using System;

namespace DraleDex.Common;

public static class Flags
{
	public static bool ShowSettingsWindow = false;
	public static bool RestartApplication = false;
    public static bool ShowEditorWindow = false;

	//#1362659 Expose "Open responses in" setting
	public static bool IsWhatsAppInstalled = false;
	public static bool IsSlackInstalled = false;

    public static bool IsGalvavio;

    public static bool UseAmplitudeDevInstance;
}
