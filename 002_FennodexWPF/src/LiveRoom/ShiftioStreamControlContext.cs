/*
 * Tracks the login flow of the streaming-service panel as one AppState value. Boolean views of
 * that state drive the bound UI. A pasted login link is accepted only when it is an absolute HTTPS
 * URI on one fixed host.
 */
using System;
using System.ComponentModel;
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;

namespace Fennodex.WPF.LiveRoom
{
	public class ShiftioStreamControlContext : INotifyPropertyChanged
	{
		public readonly StreamingContext streamingContext;
		private string loginLink;

		public enum AppState
		{
			LoginScreen, WaitingForLink, SsoLogin, LoggedIn
		}

		private AppState shiftAppState = AppState.LoginScreen;

		public ShiftioStreamControlContext(StreamingContext streamingContext)
		{
			this.streamingContext = streamingContext;
		}

		public AppState ShiftAppState
		{
			get => shiftAppState;
			set
			{
				// The Is… flags, ShowBrowser and LoginOrSso are all computed from this field, so
				// the setter must raise each of their names for bindings to refresh.
				shiftAppState = value;
				OnPropertyChanged("IsLoginScreen");
				OnPropertyChanged("IsWaitingForLink");
				OnPropertyChanged("IsSsoLogin");
				OnPropertyChanged("IsLoggedIn");
				OnPropertyChanged("ShowBrowser");
				OnPropertyChanged("LoginOrSso");
			}
		}

		public bool IsLoginScreen
		{
			get => ShiftAppState == AppState.LoginScreen;
		}
		public bool IsWaitingForLink
		{
			get => ShiftAppState == AppState.WaitingForLink;
		}
		public bool IsSsoLogin
		{
			get => ShiftAppState == AppState.SsoLogin;
		}
		public bool IsLoggedIn
		{
			get => ShiftAppState == AppState.LoggedIn;
		}
		public bool ShowBrowser
		{
			// True in every state except WaitingForLink.
			get => IsLoginScreen || IsLoggedIn || IsSsoLogin;
		}

		public bool LoginOrSso
		{
			get => IsLoginScreen || IsSsoLogin;
		}

		public string LoginLink
		{
			get => loginLink;
			set
			{
				loginLink = value;
				OnPropertyChanged("LoginLink");
				OnPropertyChanged("LoginEnabled");
			}
		}
		public bool LoginEnabled
		{
			get => loginLink?.Length > 0 &&
				Uri.TryCreate(loginLink, UriKind.Absolute, out var uri) &&
				uri.Scheme == Uri.UriSchemeHttps &&
				uri.Host == "api.shift.io";
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
