/*
 * Shows timed tooltips for elements the pointer enters, with all state held in static fields.
 * OnMouseEnter either opens a tooltip at once or starts a 400 ms open timer. Opening shows a
 * ToolTip and starts a 5000 ms close timer. Leaving the element, the close timer or a qualifying
 * key event closes it and cancels any pending open. Because every close clears _shouldOpenAgain
 * and only OnMouseLeave sets it again, a tooltip that has closed is not reopened until the pointer
 * leaves.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace C1.Silverlight.RichTextBox
{
	internal static class ToolTipHelper
	{
		#region Fields

		/// <summary>
		/// Key events for these keys leave an open tooltip showing in CloseToolTip; any other event
		/// closes it.
		/// </summary>
		private static Key[] _specialKeys = new Key[]
		{
			Key.Alt, Key.Back, Key.Delete, Key.Down, Key.End, Key.Home, Key.Insert, Key.Left,
			Key.PageDown, Key.PageUp, Key.Right, Key.Space, Key.Up
		};

		private const int _betweenShowDelay = 100;
		private const int _initialShowDelay = 400;
		private const int _showDuration = 5000;

		private static DispatcherTimer _openTimer;
		private static DispatcherTimer _closeTimer;
		private static bool _shouldOpenAgain = true;
		private static DateTime _lastToolTipClosedTime = DateTime.MinValue;
		private static ToolTip _currentToolTip;
		private static object _currentToolTipElement;
		private static object _owner;
		private static object _lastEnterSource;
		private static object _pendingContent;

		#endregion Fields

		#region Public Methods

		public static void CloseToolTip(EventArgs e)
		{
			if (_openTimer != null)
			{
				// With no tooltip showing, only the pending open is cancelled.
				if (_currentToolTip == null)
				{
					_openTimer.Stop();
					_owner = null;
					_lastEnterSource = null;
				}
				else if (!(e is KeyEventArgs && _specialKeys.Contains(((KeyEventArgs)e).Key)))
				{
					CloseAutomaticToolTip();
				}
			}
		}

		public static void OnMouseEnter(object element, object content)
		{
			// Entering the same element again does nothing until a leave or a close resets
			// _lastEnterSource.
			if (_lastEnterSource == null || _lastEnterSource != element)
			{
				if (_currentToolTip != null)
				{
					if (element == _currentToolTipElement)
						return;
					else
						CloseAutomaticToolTip();
				}

				_owner = element;
				_lastEnterSource = element;

				// Example: if the last tooltip closed 60 ms ago, 60 <= 100, so the new one opens
				// at once and skips the 400 ms delay.
				if (DateTime.Now - _lastToolTipClosedTime <= TimeSpan.FromMilliseconds(_betweenShowDelay))
				{
					OpenAutomaticToolTip(content);
				}
				else
				{
					_pendingContent = content;

					if (_openTimer == null)
					{
						_openTimer = new DispatcherTimer();
						// The handler reads _pendingContent when the timer fires, so a later enter
						// replaces the content of an open that is still pending.
						_openTimer.Tick += (s, e) =>
						{
							OpenAutomaticToolTip(_pendingContent);
						};
					}

					_openTimer.Interval = TimeSpan.FromMilliseconds(_initialShowDelay);
					_openTimer.Start();
				}
			}
		}

		public static void OnMouseLeave()
		{
			if (_currentToolTip == null)
			{
				_openTimer.Stop();
				_owner = null;
				_lastEnterSource = null;
			}
			else
			{
				CloseAutomaticToolTip();
			}

			_shouldOpenAgain = true;
		}

		#endregion Public Methods

		#region Private Methods

		private static void OpenAutomaticToolTip(object content)
		{
			if (_shouldOpenAgain)
			{
				_openTimer.Stop();

				// A leave or a close nulls _owner, so a timer tick after either one shows nothing.
				if (_owner == null)
					return;

				// A ToolTip passed as content is shown as it is; any other content is wrapped in a
				// new ToolTip.
				ToolTip newToolTip = content as ToolTip ?? new ToolTip { Content = content };
				_currentToolTip = newToolTip;
				_currentToolTip.IsOpen = true;

				if (_closeTimer == null)
				{
					_closeTimer = new DispatcherTimer();
					_closeTimer.Tick += (s, e) =>
					{
						CloseAutomaticToolTip();
					};
				}

				_closeTimer.Interval = TimeSpan.FromMilliseconds(_showDuration);
				_closeTimer.Start();
			}
		}

		private static void CloseAutomaticToolTip()
		{
			_closeTimer.Stop();
			_currentToolTip.IsOpen = false;
			_currentToolTip = null;
			_owner = null;
			_lastEnterSource = null;
			// Starts the 100 ms window that OnMouseEnter checks to reopen at once.
			_lastToolTipClosedTime = DateTime.Now;
			_shouldOpenAgain = false;
		}

		#endregion Private Methods
	}
}
