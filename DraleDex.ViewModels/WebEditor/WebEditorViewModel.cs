/*
 * Drives an embedded web editor by building a WebViewHostController and routing its navigation,
 * new-window, message and lifecycle callbacks into this class. Once the host is initialised, it
 * signs the user in by loading a login URL. Per-URL rules send each navigation to the view, to the
 * app's own navigation, to the external browser, or drop it. Text given to PostText waits in
 * lastText until the page posts READY, and SendText then forwards it.
 */
using DraleDex.ViewModels.WebEditor.message;

namespace DraleDex.ViewModels.WebEditor;

using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Input;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.WebView;
using EventAggregator;
using LanguageResource;
using Microsoft.Web.WebView2.Wpf;
using DraleDex.Common.Models;
using CommunityToolkit.Mvvm.Input;
using EventAggregator.Events;
using Newtonsoft.Json;

public partial class WebEditorViewModel : ViewModelBase, IDisposable
{
	private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
	private readonly IAppSettings _appSettingsContext;
	private readonly IBrandSpecificConstants _brandSpecificConstants;
	private readonly IEventAggregator _eventAggregator;
	private readonly WebViewHostController _host;
	private readonly DraleDex.Common.AppNavigation? _ltAppNavigation;
	/// <summary>
	/// Set after the login URL is loaded and cleared before the host recreates its web view, so the
	/// next initialisation loads it again.
	/// </summary>
	private bool _defaultLoaded;

	public WebView2 webView => _host.WebView;

	public string WebEditorTitle => LocalizationProvider.GetLocalizedString("EditorWindowTitle");

	/// <summary>
	/// Holds a page requested before the browser core existed. It is used and cleared at the next
	/// navigation to EditorNewDocUrl.
	/// </summary>
	private string _customDestination = string.Empty;

	public WebEditorViewModel(IAppSettings appSettingsContext,
		AppNavigation? appNavigation,
		IEventAggregator eventAggregator,
		IBrandSpecificConstants brandSpecificConstants)
	{
		_appSettingsContext = appSettingsContext;
		_brandSpecificConstants = brandSpecificConstants;
		_ltAppNavigation = appNavigation;
		_eventAggregator = eventAggregator;

		// Web-app event parsing is off; OnRawMessageReceived reads the raw messages instead.
		_host = new WebViewHostController(new WebViewHostOptions
		{
			LogName = "WebEditor",
			UserAgentProduct = "DraleDexDesktopWindows",
			ParseWebAppEvents = false,
			ShouldInterceptNavigation = TryInterceptNavigation,
			ShouldHandleNewWindow = TryHandleNewWindow
		});

		_host.RawMessageReceived += OnRawMessageReceived;
		_host.Initialized += OnHostInitialized;
		_host.BeforeRecreate += OnHostBeforeRecreate;
		// Re-raises webView so bindings pick up the control the host supplies after recreation.
		_host.WebViewChanged += (_, _) => OnPropertyChanged(nameof(webView));
	}

	/// <summary>
	/// The toolkit generates an ActivatedCommand property from this method.
	/// </summary>
	[RelayCommand]
	private void Activated()
	{
		_eventAggregator.Publish(new AppWindowInFocusEvent());
	}

	/// <summary>
	/// Loads the signed-in editor at most once per web view. With no logged-in user, the flag stays
	/// false so a later call can still load it.
	/// </summary>
	public void EnsureDefaultSource()
	{
		if (_defaultLoaded)
		{
			return;
		}

		// check logged in
		if (!_appSettingsContext.IsUserLoggedIn())
		{
			return;
		}

		// create default url with login state
		var loginUser = _appSettingsContext.GetLoginUser();
		var url = new StringBuilder();
		// EditorLoginUrl takes the URL-encoded user name and ID token as {0} and {1}; for example,
		// a user name "a b@c" becomes "a+b%40c".
		url.AppendFormat(_brandSpecificConstants.EditorLoginUrl, HttpUtility.UrlEncode(loginUser.UserName), HttpUtility.UrlEncode(loginUser.IdToken));

		var finalUrl = url.ToString();
		// Navigate needs the core; before it exists, setting Source makes the control load the URL
		// once it initialises.
		if (webView.CoreWebView2 != null)
		{
			webView.CoreWebView2.Navigate(finalUrl);
		}
		else
		{
			webView.Source = new Uri(finalUrl);
		}

		_defaultLoaded = true;
	}

	public void GoToPage(string destination)
	{
		if (webView.CoreWebView2 != null)
		{
			webView.CoreWebView2.Navigate(destination);
		}
		else
		{
			// TryInterceptNavigation later uses this in place of EditorNewDocUrl.
			_customDestination = destination;
		}
	}

	private void OnHostInitialized(object sender, bool success)
	{
		if (!success)
		{
			return;
		}

		// Removing first keeps a single handler if Initialized fires more than once.
		webView.KeyUp -= WebView_KeyUp;
		webView.KeyUp += WebView_KeyUp;

		EnsureDefaultSource();
	}

	private void OnHostBeforeRecreate(object sender, EventArgs e)
	{
		try { webView.KeyUp -= WebView_KeyUp; } catch (InvalidOperationException) { }
		_defaultLoaded = false;
	}

	private void WebView_KeyUp(object sender, KeyEventArgs e)
	{
		// ctrl+f
		if (e.Key != Key.F || (Keyboard.Modifiers & ModifierKeys.Control) <= 0)
		{
			return;
		}

		var msg = JsonConvert.SerializeObject(new CommandMessage { command = "SEARCH" }, Formatting.Indented);
		webView.CoreWebView2.PostWebMessageAsJson(msg);
		e.Handled = true;
	}

	/// <summary>
	/// Returns true for URLs dealt with here and false for those left to the web view. Blocked
	/// routes are tested before allowed ones, so a URL in both is blocked.
	/// </summary>
	private bool TryInterceptNavigation(string url)
	{
		// Logs only the part before the first ? or #, so "a/b?t=1" logs as "a/b".
		Logger.Trace("navigation started to : " + url?.Split('?', '#')[0]);
		if (string.IsNullOrEmpty(url) || url.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}

		// App-protocol links go to the navigation delegate; if it is null, they are dropped.
		if (url.StartsWith(_brandSpecificConstants.UriProtocolName + "://"))
		{
			_ltAppNavigation?.Invoke(url);
			return true;
		}

		if (_brandSpecificConstants.NotAllowedEditorRoutes.Contains(url))
		{
			return true;
		}

		// Everything not allowed, apart from the hard-coded login page, opens externally.
		if (!_brandSpecificConstants.AllowedEditorRoutes.Contains(url)
			&& !url.StartsWith("https://login.example/webextension/login", StringComparison.Ordinal))
		{
			CommonMethods.OpenUrl(url);
			return true;
		}

		// Only allowed URLs reach this point. A pending destination replaces the new-document page
		// once.
		if (url.Equals(_brandSpecificConstants.EditorNewDocUrl)
			&& !string.IsNullOrEmpty(_customDestination))
		{
			webView.CoreWebView2.Navigate(_customDestination);
			_customDestination = string.Empty;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Always returns true. Only URLs that are not allowed, not the login page and not blocked are
	/// opened externally.
	/// </summary>
	private bool TryHandleNewWindow(string url)
	{
		if (string.IsNullOrEmpty(url) || url.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}

		if (!_brandSpecificConstants.AllowedEditorRoutes.Contains(url)
			&& !url.Contains("https://login.example/webextension/login")
			&& !_brandSpecificConstants.NotAllowedEditorRoutes.Contains(url))
		{
			CommonMethods.OpenUrl(url);
		}

		return true;
	}

	/// <summary>
	/// Sends the waiting text only when the page reports READY, then clears it so a later READY
	/// does not resend it.
	/// </summary>
	private void OnRawMessageReceived(object sender, string response)
	{
		dynamic message = JsonConvert.DeserializeObject(response);
		if (message == null)
		{
			return;
		}

		if (string.IsNullOrEmpty(lastText))
		{
			return;
		}

		if (message.command != "READY")
		{
			return;
		}

		SendText();
		lastText = string.Empty;
	}

	/// <summary>
	/// Detaches the key and host handlers, then disposes the host.
	/// </summary>
	public void Dispose()
	{
		try { webView.KeyUp -= WebView_KeyUp; } catch (InvalidOperationException) { }
		_host.RawMessageReceived -= OnRawMessageReceived;
		_host.Initialized -= OnHostInitialized;
		_host.BeforeRecreate -= OnHostBeforeRecreate;
		_host.Dispose();
	}

	private string lastText = string.Empty;

	private bool lastTextHtml;

	/// <summary>
	/// Only stores the text. The regex strips the Version…EndSelection header of the Windows
	/// clipboard HTML format.
	/// </summary>
	public void PostText(string text, bool isHtml)
	{
		lastText = Regex.Replace(text, "Version:.+[\x00-\x7F]StartHTML:.+[\x00-\x7F]EndHTML:.+[\x00-\x7F]StartFragment:.+[\x00-\x7F]" +
									  "EndFragment:.+[\x00-\x7F]StartSelection:.+[\x00-\x7F]EndSelection:.+[\x00-\x7F]", string.Empty);
		lastTextHtml = isHtml;
	}

	/// <summary>
	/// Does not clear lastText, and skips the post while the core is null.
	/// </summary>
	public void SendText()
	{
		Logger.Trace($"SendText to webview (ist empty ? {string.IsNullOrEmpty(lastText)})");
		var msg = JsonConvert.SerializeObject(new CheckTextMessage(lastText, lastTextHtml), Formatting.Indented);
		webView.CoreWebView2?.PostWebMessageAsJson(msg);
	}

	public class CommandMessage
	{
		public string command { get; set; }
	}
}
