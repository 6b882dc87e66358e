/*
 * Controller actions for the host settings dialogs. The popup actions render a settings partial
 * view from the HostSetting object kept in session under "HOSTSETTINGS". The update actions change
 * fields on that object only where its HostPermission flags allow, put it back in session, and
 * most then call ApplyHostSettings with their settings group and the posted mode. Security and
 * terminal services updates also push ACLs when the session marks them modified, and access times
 * are packed as seven 6-byte day bitmaps. Each action first checks HostConnectionActive, and logs
 * failures before returning an error result.
 */
using System;
using System.Web.Mvc;

using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using Proxy.Entity.Security;
using Proxy.PrxException;
using BrineLio.Core;
using BrineLio.Helpers;
using BrineLio.Models.Misc;

using BrineLio.Controllers;
using Entity = Proxy.Entity;

namespace BrineLio.Controllers
{
	public partial class HostsController : RefactorController
	{
		#region Dialog Action Sequences

		/// <summary>
		/// Validates the beep interval and host name before touching any setting. It then copies
		/// each posted value into the session HostSetting only where the matching permission
		/// allows, and finally applies the GENERAL group.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult UpdateGeneralSettings(string txtHostName, string idleComboBox, string connComboBox, bool cbBeepOnConnect, string txtBeepInterval, bool cbNotification, bool cbFTNotifications, bool cbActiveUsers, string hostSettingsMode, bool cbShowBugPanel, bool cbWatermarkMonitors, bool cbWatermarkConnections, int? ddlWatermarkSize, int? ddlWatermarkLocation)
		{
			try
			{
				if (HostConnectionActive())
				{
					int beepInterval;
					// A null, empty or non-numeric interval fails TryParse and returns an error
					// before any setting changes.
					if (!int.TryParse(txtBeepInterval, out beepInterval))
					{
						return GenerateJsonResultError("Please enter a positive integer.");
					}
					// The accepted range is 0 to 9999 inclusive. Zero is valid and turns repeated
					// beeping off further down.
					if (beepInterval < 0 || beepInterval > 9999)
					{
						// The localized range message is formatted with the bounds 0 and 9999.
						return GenerateJsonResultError(String.Format(LocalizeManager.Localize.LocalizeString("IDS_ERROR_INT_RANGE", BrowserLocale()), 0, 9999));
					}
					// -- General
					txtHostName = ProxyUtils.DecodeInput(txtHostName);
					var localize = LocalizeManager.Localize;
					// The 80-character limit applies to the decoded text. An empty or null name
					// passes, and the thrown BrineLioException is caught below and returned as a
					// JSON result.
					if (!String.IsNullOrEmpty(txtHostName) && txtHostName.Length > 80)
						throw new BrineLioException(String.Format(localize.LocalizeString("IDS_FMT_STRING_TOO_LONG", BrowserLocale()),
							localize.LocalizeString("IDS_STATION_NAME", BrowserLocale()), 80));

					// If the session entry is missing, hostSetting is null and the first member
					// access throws, which ends in the catch block below.
					var hostSetting = (Entity.Web.HostSetting) PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
					// When the name is not editable, the posted value is validated but dropped.
					if (hostSetting.HostPermission.StationNameEditable)
						hostSetting.StationName.Value = txtHostName;
					// A host that supports no appearance skips both appearance fields entirely.
					if (!hostSetting.HostPermission.SupportNoAppearance)
					{
						if (hostSetting.HostPermission.IdleAppearanceEditable)
							hostSetting.IdleAppearance.Value = (WindowAppearance) int.Parse(idleComboBox);
						if (hostSetting.HostPermission.ConnectedAppearanceEditable)
							hostSetting.ConnectedAppearance.Value = (WindowAppearance) int.Parse(connComboBox);
					}
					if (!hostSetting.HostPermission.SupportNoBeep)
					{
						if (hostSetting.HostPermission.BeepOnConnectEditable)
							hostSetting.BeepOnConnect.Value = cbBeepOnConnect;

						if (hostSetting.HostPermission.BeepEveryEditable)
						{
							// BeepEvery is derived from the interval. For example, 30 stores
							// BeepEvery true with interval 30, and 0 stores BeepEvery false with
							// interval 0.
							hostSetting.BeepEvery.Value = beepInterval != 0;
							hostSetting.BeepInterval.Value = beepInterval;
						}
					}

					if (hostSetting.HostPermission.SupportHostNotifications || hostSetting.HostPermission.SupportHostActiveUsers)
					{
						// The flag word starts at zero and is written whenever either feature is
						// supported, so each unchecked box leaves its flag cleared. For example,
						// chat and active users checked gives CHAT_SESSION_NOTIFY |
						// SHOW_ACTIVE_USERS.
						int hostNotificationValue = 0;
						if (hostSetting.HostPermission.SupportHostNotifications && hostSetting.HostPermission.HostNotificationsEditable)
						{
							if (cbNotification)
								hostNotificationValue = hostNotificationValue | (int)HostNotifications.CHAT_SESSION_NOTIFY;
							if (cbFTNotifications)
								hostNotificationValue = hostNotificationValue | (int)HostNotifications.FT_SESSION_NOTIFY;
						}
						// Active users is gated by the same HostNotificationsEditable permission
						// as the two notification flags.
						if (hostSetting.HostPermission.SupportHostActiveUsers && hostSetting.HostPermission.HostNotificationsEditable)
						{
							if (cbActiveUsers)
								hostNotificationValue = hostNotificationValue | (int)HostNotifications.SHOW_ACTIVE_USERS;
						}
						hostSetting.HostNotifications.Value = hostNotificationValue;
					}
					if (hostSetting.HostPermission.ShowBugPanelEditable)
						hostSetting.ShowBugPanel.Value = cbShowBugPanel;

					if (hostSetting.HostPermission.WatermarksEditable)
					{
						hostSetting.WatermarkMonitors.Value = cbWatermarkMonitors;
						hostSetting.WatermarkConnections.Value = cbWatermarkConnections;
						// Size and location are written only as a pair. If either dropdown posts
						// no value, both keep their previous values.
						if (hostSetting.HostPermission.SupportWatermarkSettings &&
							ddlWatermarkSize != null && ddlWatermarkLocation != null)
						{
							hostSetting.WatermarkSize.Value = (int)ddlWatermarkSize;
							hostSetting.WatermarkLocation.Value = (int)ddlWatermarkLocation;

						}
					}
					// The edited object goes back under the same session key before
					// ApplyHostSettings is called with the GENERAL group and the posted mode.
					PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSetting;
					ApplyHostSettings(HostSettingGroup.GENERAL, hostSettingsMode);
					return JsonEmptyResult();
				}

				// Reached only when there is no active host connection. Nothing is changed.
				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(UpdateGeneralSettings)}::HostDisconnect");
				return GenerateJsonResultError(NoHostConnectionError());
			}
			catch (Exception e)
			{
				// Every exception from the try block ends here and is logged, including the
				// validation errors thrown above and parse failures. GenerateJsonResult then
				// reports it to the client.
				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(UpdateGeneralSettings)}");
				LogManager.PrxLog.WriteException(e);
				return GenerateJsonResult(e);
			}
		}

		#region Security

		/// <summary>
		/// Renders the security dialog with the session HostSetting as its model. On a lost
		/// connection it returns a JSON error instead of a view.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult SecuritySettingsPopup()
		{
			try
			{
                if (HostConnectionActive())
                {
					return PartialView("~/Views/Controls/HostSettings/SecuritySettings.ascx", (Entity.Web.HostSetting) PrxContext.Current.HttpContext.Session["HOSTSETTINGS"]);
                }

				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(SecuritySettingsPopup)}::HostDisconnect");
				return GenerateJsonResultError(NoHostConnectionError());
			}
			catch (Exception e)
			{
				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(SecuritySettingsPopup)}");
				LogManager.PrxLog.WriteException(e);
				return GenerateJsonResult(e);
			}
		}

		/// <summary>
		/// Reads rbWindowSecurity as an integer. The value 0 runs the password validation and
		/// storage path, and any other parsed value skips it. Both cases then set
		/// UseWindowsSecurity and apply the SECURITY group. The result is "1" or "2", with nothing
		/// applied, when a password pair is empty and its matching ok flag is "0".
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult UpdateHostSecuritySettings(string rbWindowSecurity, string txtSimplePwd, string txtConfirmSimplePwd, string rbHostSettingPassword, string txtSettingsPwd, string txtConfirmSettingsPwd, bool cbPeerToPeerAdmin, string simplePwdOk, string settingPwdOk, string hostSettingsMode)
		{
			try
			{
				if (HostConnectionActive())
				{
					var hostSetting = (Entity.Web.HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
					// Without the permission, or with an empty radio value, the whole update is
					// skipped. WriteRemoteHostSecurity still runs below.
					if (hostSetting.HostPermission.UseWindowsSecurityEditable && !String.IsNullOrEmpty(rbWindowSecurity))
					{
						int useWindowsSecurity = -1;
						// A non-numeric radio value skips the password handling,
						// UseWindowsSecurity and ApplyHostSettings alike.
						if (int.TryParse(rbWindowSecurity, out useWindowsSecurity))
						{
							if (useWindowsSecurity == 0)
							{
								txtSimplePwd = ProxyUtils.DecodeInput(txtSimplePwd);
								txtConfirmSimplePwd = ProxyUtils.DecodeInput(txtConfirmSimplePwd);
								txtSettingsPwd = ProxyUtils.DecodeInput(txtSettingsPwd);
								txtConfirmSettingsPwd = ProxyUtils.DecodeInput(txtConfirmSettingsPwd);
								#region Validation
								// The match check runs only when both fields are filled. One
								// filled field and one empty field passes here, and it is also not
								// stored further down.
								if (!String.IsNullOrEmpty(txtSimplePwd) && !String.IsNullOrEmpty(txtConfirmSimplePwd))
								{
									if (!txtSimplePwd.Equals(txtConfirmSimplePwd))
										throw new BrineLioException("The password was not correctly confirmed. Be sure that the confirmation password exactly matches the password.");
								}

								if (!String.IsNullOrEmpty(txtSettingsPwd) && !String.IsNullOrEmpty(txtConfirmSettingsPwd))
								{
									if (!txtSettingsPwd.Equals(txtConfirmSettingsPwd))
										throw new BrineLioException("The password was not correctly confirmed. Be sure that the confirmation password exactly matches the password.");
								}

								// Both simple fields empty: an ok flag of "0" returns "1" before
								// the rest of this call runs, and "1" clears the simple password
								// if it is editable. A null simplePwdOk throws, which the catch
								// handles.
								if (String.IsNullOrEmpty(txtSimplePwd) && String.IsNullOrEmpty(txtConfirmSimplePwd))
								{
									if (simplePwdOk.Equals("0"))
									{
										return GenerateJsonResult("1");
									}
									else if (simplePwdOk.Equals("1") && hostSetting.HostPermission.PasswordEditable)
									{
										hostSetting.SimplePassword.SetValue(String.Empty);
									}
								}

								if (!String.IsNullOrEmpty(rbHostSettingPassword))
								{
									int hostSettingPasswordType = -1;
									if (int.TryParse(rbHostSettingPassword, out hostSettingPasswordType))
									{
										if (String.IsNullOrEmpty(txtSettingsPwd) && String.IsNullOrEmpty(txtConfirmSettingsPwd))
										{
											// Returns "2" only for USE_SPECIFIC_PASSWORD with both
											// settings password fields empty and settingPwdOk "0".
											// Any other combination continues.
											if (hostSettingPasswordType == (int) RequiredAdminPassword.USE_SPECIFIC_PASSWORD && settingPwdOk.Equals("0"))
											{
												return GenerateJsonResult("2");
											}
										}
										if (hostSetting.HostPermission.AdminPasswordRequiredEditable)
										{
											// The posted integer is cast to RequiredAdminPassword.
											// Choosing NEVER_REQUIRED also clears the stored admin
											// password.
											hostSetting.RequireAdminPasword.Value = (RequiredAdminPassword)hostSettingPasswordType;
											if (hostSettingPasswordType == (int) RequiredAdminPassword.NEVER_REQUIRED)
											{
												hostSetting.AdminPassword.SetValue(String.Empty);
											}
										}
									}
								}
								#endregion

								if (hostSetting.HostPermission.AllowRemoteAdminEditable)
									hostSetting.AllowRemoteAdmin.Value = cbPeerToPeerAdmin;

								if (hostSetting.HostPermission.PasswordEditable)
								{
									if (!String.IsNullOrEmpty(txtSimplePwd) && !String.IsNullOrEmpty(txtConfirmSimplePwd))
									{
										// If either field holds the sixteen-asterisk string, the
										// stored simple password is left as it is.
										if (!txtSimplePwd.Equals("****************") &&
										    !txtConfirmSimplePwd.Equals("****************"))
											hostSetting.SimplePassword.SetValue(txtSimplePwd);
									}
								}
								if (hostSetting.HostPermission.AdminPasswordEditable)
								{
									if (!String.IsNullOrEmpty(txtSettingsPwd) && !String.IsNullOrEmpty(txtConfirmSettingsPwd))
									{
										// The admin password follows the same rule: both fields
										// filled, and neither equal to the sixteen-asterisk
										// string.
										if (!txtSettingsPwd.Equals("****************") &&
										    !txtConfirmSettingsPwd.Equals("****************"))
											hostSetting.AdminPassword.SetValue(txtSettingsPwd);
									}
								}
							}
							// Any parsed value other than 0 counts as Windows security. For
							// example, 0 stores false and 1 stores true.
							hostSetting.UseWindowsSecurity.Value = useWindowsSecurity != 0;
							ApplyHostSettings(HostSettingGroup.SECURITY, hostSettingsMode);
						}
					}

					// Runs whether or not the security fields above were applied, so a modified
					// ACL is pushed even when the radio value is empty.
					WriteRemoteHostSecurity(hostSetting);
					return JsonEmptyResult();
				}

				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(UpdateHostSecuritySettings)}::HostDisconnect");
				return GenerateJsonResultError(NoHostConnectionError());
			}
			catch (Exception e)
			{
				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(UpdateHostSecuritySettings)}");
				LogManager.PrxLog.WriteException(e);
				return GenerateJsonResult(e);
			}
		}

		// ACL changes are pushed separately from ApplyHostSettings, and only when the
		// session marks them as modified. The current read and write rights decide
		// which parts SetRemoteHostSecurity may change (the security settings' OK and the
		// host permissions' Apply).
		private void WriteRemoteHostSecurity(Entity.Web.HostSetting hostSetting)
		{
			// A null ACL or a cleared modified flag makes this method a no-op.
			if (hostSetting.RemoteHostSecurity != null && hostSetting.RemoteHostSecurityModified)
			{
				// The current rights for the service, settings and admin areas are each checked
				// for READ_DAC and WRITE_DAC. The six results are passed as read/write pairs in
				// that order.
				var hostSecurity = RemoteHostAccess();
				bool readServiceRights = HostContext.HostSecurityManager.CheckPermission(SecurityActions.READ_DAC,
																						 (SecurityRights)hostSecurity.HostServiceRights);
				bool readSettingRights = HostContext.HostSecurityManager.CheckPermission(SecurityActions.READ_DAC,
																						 (SecurityRights)hostSecurity.HostSettingsRights);
				bool readAdminRights = HostContext.HostSecurityManager.CheckPermission(SecurityActions.READ_DAC,
																					   (SecurityRights)hostSecurity.HostAdminRights);
				bool writeServiceRights = HostContext.HostSecurityManager.CheckPermission(SecurityActions.WRITE_DAC,
																						  (SecurityRights)hostSecurity.HostServiceRights);
				bool writeSettingRights = HostContext.HostSecurityManager.CheckPermission(SecurityActions.WRITE_DAC,
																						  (SecurityRights)hostSecurity.HostSettingsRights);
				bool writeAdminRights = HostContext.HostSecurityManager.CheckPermission(SecurityActions.WRITE_DAC,
																						(SecurityRights)hostSecurity.HostAdminRights);

				HostContext.HostSecurityManager.SetRemoteHostSecurity(hostSetting.RemoteHostSecurity,
																	  readServiceRights, writeServiceRights,
																	  readSettingRights, writeSettingRights,
																	  readAdminRights, writeAdminRights);
			}
		}

		#endregion

		#region Terminal Services

		/// <summary>
		/// The Citrix flag is stored, and the TERMINAL_SERVICES group applied, only when it is
		/// editable. The TS users ACL is written either way.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult UpdateTerminalServiceSettings(bool cbCitrixDesktopOnly, string hostSettingsMode)
		{
			try
			{
				if (HostConnectionActive())
				{
					var hostSetting = (Entity.Web.HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
					#region Citrix fields
					if (hostSetting.HostPermission.CitrixDesktopOnlyEditable)
					{
						hostSetting.CitrixDesktopOnly.Value = cbCitrixDesktopOnly;
						ApplyHostSettings(HostSettingGroup.TERMINAL_SERVICES, hostSettingsMode);
					}

					// This runs independently of the Citrix permission above.
					WriteTSUsersSecurity(hostSetting);
					#endregion
					return JsonEmptyResult();
				}

				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(UpdateTerminalServiceSettings)}::HostDisconnect");
				return GenerateJsonResultError(NoHostConnectionError());
			}
			catch (Exception e)
			{
				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(UpdateTerminalServiceSettings)}");
				LogManager.PrxLog.WriteException(e);
				return GenerateJsonResult(e);
			}
		}

		// The TS users ACL, when the session marks it as modified (the terminal services settings' OK and the
		// TS users' Apply).
		private void WriteTSUsersSecurity(Entity.Web.HostSetting hostSetting)
		{
			// Follows the same pattern as WriteRemoteHostSecurity, but with a single rights value
			// that decides both read and write access.
			if (hostSetting.TSUsersSecurity != null && hostSetting.TSUsersSecurityModified)
			{
				var tsUsersSecurity = TSUsersAccess();
				bool readRights = HostContext.HostSecurityManager.CheckPermission(SecurityActions.READ_DAC,
																				  (SecurityRights)tsUsersSecurity.TSUsersRights);
				bool writeRights = HostContext.HostSecurityManager.CheckPermission(SecurityActions.WRITE_DAC,
																				   (SecurityRights)tsUsersSecurity.TSUsersRights);
				HostContext.HostSecurityManager.SetTSUsersSecurity(hostSetting.TSUsersSecurity, readRights, writeRights);
			}
		}

		/// <summary>
		/// Unlike most popups here, failures come back as the ErrorDisplay partial view. A lost
		/// connection fills in Message, and an exception fills in ExceptionToReport.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult HostTSSettingsPopup()
		{
			try
			{
				if (HostConnectionActive())
				{
					return PartialView("~/Views/Controls/HostSettings/TerminalServices.ascx", (Entity.Web.HostSetting) PrxContext.Current.HttpContext.Session["HOSTSETTINGS"]);
				}

				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(HostTSSettingsPopup)}::HostDisconnect");
				var errorModel = new ErrorData
				{
					ExceptionToReport = null,
					Message = NoHostConnectionError(),
				};
				return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorModel);
			}
			catch (Exception e)
			{
				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(HostTSSettingsPopup)}");
				LogManager.PrxLog.WriteException(e);
				var errorModel = new ErrorData
				{
					ExceptionToReport = e
				};
				return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorModel);
			}
		}
		#endregion

		#region Options

		/// <summary>
		/// Renders the options dialog from the session HostSetting. A lost connection returns a
		/// JSON error.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult OptionsSettingsPopup()
		{
			try
			{
				if (HostConnectionActive())
				{
					return PartialView("~/Views/Controls/HostSettings/OptionsSettings.ascx", (Entity.Web.HostSetting) PrxContext.Current.HttpContext.Session["HOSTSETTINGS"]);
				}

				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(OptionsSettingsPopup)}::HostDisconnect");
				return GenerateJsonResultError(NoHostConnectionError());
			}
			catch (Exception e)
			{
				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(OptionsSettingsPopup)}");
				LogManager.PrxLog.WriteException(e);
				return GenerateJsonResult(e);
			}
		}

		/// <summary>
		/// Each radio integer is cast straight to its enum. The host fields are written only where
		/// support and edit permissions both hold, and then the OPTIONS group is applied.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult UpdateOptionsSettings(int rbActionOnDisconnect, int rbKeySuppression, int rbScreenBlanking, string hostSettingsMode, string txtBlankScreenMessage, string txtBlankScreenBackground)
		{
			try
			{
				if (HostConnectionActive())
				{
					var localize = LocalizeManager.Localize;
					var hostSetting = (Entity.Web.HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];

					// Key suppression is written when either suppression mode is supported and the
					// field is editable.
					if (hostSetting.HostPermission.SuppressEnabledSupported || hostSetting.HostPermission.SuppressAlwaysSupported)
					{
						if (hostSetting.HostPermission.KeySuppressionEditable)
							hostSetting.KeySuppression.Value = (SuppressKeys)rbKeySuppression;
					}

					if (hostSetting.HostPermission.SupportPermitScreenBlankingOnConnect || hostSetting.HostPermission.SupportPermitScreenBlankingOnStartup)
					{
						if (hostSetting.HostPermission.ScreenBlankingEditable)
						{
							hostSetting.BlankScreen.Value = (BlankScreen)rbScreenBlanking;
							if (hostSetting.HostPermission.SupportScreenBlankingSettings)
							{
								// A null message is stored as an empty string.
								hostSetting.BlankScreenMessage.Value = txtBlankScreenMessage ?? string.Empty;
								int bkgd;
								// Leading '#' characters are trimmed and the rest parsed as hex.
								// For example, "#FF8000" stores 16744448. An empty or invalid
								// value leaves the background unchanged.
								if (int.TryParse((txtBlankScreenBackground ?? string.Empty).TrimStart('#'), System.Globalization.NumberStyles.HexNumber,
												 null, out bkgd))
								{
									hostSetting.BlankScreenBackground.Value = bkgd;
								}
							}
						}
					}

					// One radio value drives two booleans. LOCK_LOCAL_WORKSTATION_VALUE sets lock
					// true and reboot false, REBOOT_LOCAL_WORKSTATION_VALUE does the reverse, and
					// any other value sets both to false, where each is supported and editable.
					var action = (ActionOnDisconnect)rbActionOnDisconnect;
					if (hostSetting.HostPermission.SupportLockWorkstationOnDisconnect && hostSetting.HostPermission.LockWorkstationOnDisconnectEditable)
					{
						hostSetting.LockWorkstationOnDisconnect.Value = (action == ActionOnDisconnect.LOCK_LOCAL_WORKSTATION_VALUE);
					}
					if (hostSetting.HostPermission.SupportRebootOnDisconnect && hostSetting.HostPermission.RebootEditable)
					{
						hostSetting.RebootComputerOnDisconnect.Value = (action == ActionOnDisconnect.REBOOT_LOCAL_WORKSTATION_VALUE);
					}

					// Stored back in session before the OPTIONS group is applied.
					PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSetting;

					ApplyHostSettings(HostSettingGroup.OPTIONS, hostSettingsMode);
					return JsonEmptyResult();
				}

				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(UpdateOptionsSettings)}::HostDisconnect");
				return GenerateJsonResultError(NoHostConnectionError());
			}
			catch (Exception e)
			{
				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(UpdateOptionsSettings)}");
				LogManager.PrxLog.WriteException(e);
				return GenerateJsonResult(e);
			}
		}

		#endregion

		#region Connections
		/// <summary>
		/// Renders the access dialog from the session HostSetting. A lost connection returns a JSON
		/// error.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult AccessSettingsPopup()
		{
			try
			{
				if (HostConnectionActive())
				{
					return PartialView("~/Views/Controls/HostSettings/AccessSettings.ascx", (Entity.Web.HostSetting) PrxContext.Current.HttpContext.Session["HOSTSETTINGS"]);
				}

				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(AccessSettingsPopup)}::HostDisconnect");
				return GenerateJsonResultError(NoHostConnectionError());
			}
			catch (Exception e)
			{
				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(AccessSettingsPopup)}");
				LogManager.PrxLog.WriteException(e);
				return GenerateJsonResult(e);
			}
		}

		/// <summary>
		/// Takes seven slot strings, Sunday first, and rewrites the access-time bitmap. It only
		/// updates the session copy and does not call ApplyHostSettings.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult UpdateTimeZoneSettings(string sun, string mon, string tue, string wed, string thu, string fri, string sat)
		{
			try
			{
				if (HostConnectionActive())
				{
					var hostSetting = (Entity.Web.HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
					if (hostSetting.HostPermission.AccessTimesEditable)
					{
						// The array holds consecutive 6-byte day blocks. The copies below write
						// through offset 42, so a shorter array makes Array.Copy throw.
						byte[] accessBytes = hostSetting.AccessTimesBytes;
						var days = new[] { sun, mon, tue, wed, thu, fri, sat };
						for (var day = 0; day < 7; day++)
						{
							var values = days[day];
							// A fresh zeroed buffer for each day means the whole day is replaced,
							// and any slot not marked '0' ends up clear.
							var bitTemp = new byte[6];
							for (int i = 0; i < TIMEZONE_SETTINGS_BYTESIZE; i++)
							{
								// Slot i maps to byte i/8 and bit i&7. For example, slot 13 sets
								// bit 5 (0x20) of byte 1. A null day string, or one shorter than
								// TIMEZONE_SETTINGS_BYTESIZE, throws, and the catch reports it.
								if (values[i] == '0')
								{					
									bitTemp[i / 8] |= (byte)(1 << (i & 7));
								}
							}
							// Day d lands at offset d*6. For example, Wednesday (3) fills bytes 18
							// to 23.
							Array.Copy(bitTemp, 0, accessBytes, day * 6, 6);
						}
						hostSetting.AccessTimesBytes = accessBytes;
						PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSetting;
					}
					return JsonEmptyResult();
				}

				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(UpdateTimeZoneSettings)}::HostDisconnect");
				return GenerateJsonResultError(NoHostConnectionError());
			}
			catch (Exception e)
			{
				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(UpdateTimeZoneSettings)}");
				LogManager.PrxLog.WriteException(e);
				return GenerateJsonResult(e);
			}
		}

		/// <summary>
		/// The reverse of UpdateTimeZoneSettings: each set bit becomes "tzr" and each clear bit
		/// "tzg" for the view. Failures come back as the ErrorDisplay partial view.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult TimeZoneSettingsPopup()
		{
			try
			{
				if (HostConnectionActive())
				{
					var localize = LocalizeManager.Localize;
					var hostSetting = ((Entity.Web.HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"]);
					var timeZoneData = new Entity.Web.TimeZoneData();
					for (int day = 0; day < 7; day++)
					{
						var bitTemp = new byte[6];
						// Reads the same 6-byte slice at offset day*6 that UpdateTimeZoneSettings
						// writes.
						Array.Copy(hostSetting.AccessTimesBytes, day * 6, bitTemp, 0, 6);
						var returnValue = new string[TIMEZONE_SETTINGS_BYTESIZE];
						for (int i = 0; i < TIMEZONE_SETTINGS_BYTESIZE; i++)
						{
							// The bit test uses the same byte and bit mapping. For example, byte 1
							// equal to 0x20 marks slot 13 "tzr", so a '0' posted for that slot
							// shows as "tzr".
							if ((bitTemp[i / 8] & (1 << (i & 7))) == (1 << (i & 7)))
							{
								returnValue[i] = "tzr";
							}
							else
							{
								returnValue[i] = "tzg";
							}
						}
						// Day index 0 is Sunday, matching the parameter order of
						// UpdateTimeZoneSettings.
						switch (day)
						{
							case 0:
								timeZoneData.Sunday = returnValue;
								break;
							case 1:
								timeZoneData.Monday = returnValue;
								break;
							case 2:
								timeZoneData.Tuesday = returnValue;
								break;
							case 3:
								timeZoneData.Wednesday = returnValue;
								break;
							case 4:
								timeZoneData.Thursday = returnValue;
								break;
							case 5:
								timeZoneData.Friday = returnValue;
								break;
							case 6:
								timeZoneData.Saturday = returnValue;
								break;
						}
					}
					return PartialView("~/Views/Controls/HostSettings/TimeZoneSettings.ascx", timeZoneData);
				}

				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(TimeZoneSettingsPopup)}::HostDisconnect");
				var errorModel = new ErrorData
				{
					ExceptionToReport = null,
					Message = NoHostConnectionError(),
				};
				return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorModel);
			}
			catch (Exception e)
			{
				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(TimeZoneSettingsPopup)}");
				LogManager.PrxLog.WriteException(e);
				var errorModel = new ErrorData
				{
					ExceptionToReport = e
				};
				return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorModel);
			}
		}

		/// <summary>
		/// Uses the same Sunday-first numbering. Any value outside 0 to 6 returns an empty string.
		/// </summary>
		private string DayName(int dayNum)
		{
			switch (dayNum)
			{
				case 0: return "Sunday";
				case 1: return "Monday";
				case 2: return "Tuesday";
				case 3: return "Wednesday";
				case 4: return "Thursday";
				case 5: return "Friday";
				case 6: return "Saturday";
				default: return String.Empty;
			}
		}

		/// <summary>
		/// Access restrictions, connection permission details and service flags are each written
		/// only under their permissions, and then the HOST_ACCESS group is applied.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult UpdateHostAccessSettings(int rbAccessRestrictions, int rbConnectPerm, string ddlGrantTime, string ddlRequestTime, bool cbLockWks, bool cbSnLockScn, string hostSettingsMode, bool cbIC, bool cbFT, bool cbCT, bool cbRM, bool cbRP, bool cbC, bool cbSP, bool cbTM)
		{
			try
			{
				if (HostConnectionActive())
				{
					var localize = LocalizeManager.Localize;
					var hostSetting = (Entity.Web.HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
					#region Service access
					// A host that supports no access skips the access restriction entirely.
					if (!hostSetting.HostPermission.SupportNoAccess && hostSetting.HostPermission.AccessEditable)
						hostSetting.HostAccess.Value = (HostAccess)rbAccessRestrictions;

					if (hostSetting.HostPermission.PermissionEditable)
					{
						// The permission is stored first, and the branches below test this newly
						// stored value rather than the old one.
						hostSetting.HostConnectionPermission.Value = (HostPermission)rbConnectPerm;
						if (hostSetting.HostConnectionPermission.Value == HostPermission.REQUEST_BEFORE_CONNECTION
						    && !String.IsNullOrEmpty(ddlGrantTime))
						{
							// Grant time applies only to REQUEST_BEFORE_CONNECTION with a
							// non-empty value. int.Parse throws on non-numeric input, which the
							// catch handles.
							hostSetting.GrantTime.Value = int.Parse(ddlGrantTime);
						}
						// The workstation lock and request time are written only for
						// REQUEST_UPON_CONNECTION.
						if (hostSetting.HostConnectionPermission.Value == HostPermission.REQUEST_UPON_CONNECTION)
						{
							if (hostSetting.HostPermission.SupportLockWorkstationOnDefault)
								hostSetting.LockWorkstationOnDefault.Value = cbLockWks;
							if (!String.IsNullOrEmpty(ddlRequestTime))
							{
								hostSetting.RequestTime.Value = int.Parse(ddlRequestTime);
							}
						}
						// Written for every permission except SHOW_NO_PROMPTS.
						if (hostSetting.HostPermission.SupportSensitiveToLockScreen &&
							hostSetting.HostConnectionPermission.Value != HostPermission.SHOW_NO_PROMPTS)
						{
							hostSetting.SensitiveToLockScreen.Value = cbSnLockScn;
						}
					}

					if (hostSetting.HostPermission.SupportHostServicesEnabled && hostSetting.HostPermission.HostServicesEditable)
					{
						// Built from zero, so every unchecked service ends up disabled. For
						// example, only cbIC and cbFT gives INTERACTIVE_CHAT_ENABLED_DEFAULT_VALUE
						// | FILE_TRANSFER_ENABLED_DEFAULT_VALUE.
						HostServicesEnabled enabled = 0;
						if (cbIC)
							enabled = enabled | HostServicesEnabled.INTERACTIVE_CHAT_ENABLED_DEFAULT_VALUE;
						if (cbFT)
							enabled = enabled | HostServicesEnabled.FILE_TRANSFER_ENABLED_DEFAULT_VALUE;
						if (cbCT)
							enabled = enabled | HostServicesEnabled.CLIPBOARD_TRANSFER_ENABLED_DEFAULT_VALUE;
						if (cbRM)
							enabled = enabled | HostServicesEnabled.REMOTE_MEDIA_ENABLED_DEFAULT_VALUE;
						if (cbRP)
							enabled = enabled | HostServicesEnabled.RUN_PROGRAM_ENABLED_DEFAULT_VALUE;
						if (cbC)
							enabled = enabled | HostServicesEnabled.CLIPBOARD_ENABLED_DEFAULT_VALUE;
						if (cbSP)
							enabled = enabled | HostServicesEnabled.SHARE_POINT_ENABLED_DEFAULT_VALUE;
						if (cbTM)
							enabled = enabled | HostServicesEnabled.THRALL_MODE_ENABLED_DEFAULT_VALUE;
						hostSetting.HostServicesEnabled.Value = enabled;
					}
					#endregion
					// Stored back in session before the HOST_ACCESS group is applied.
					PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSetting;
					ApplyHostSettings(HostSettingGroup.HOST_ACCESS, hostSettingsMode);

					return JsonEmptyResult();
				}

				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(UpdateHostAccessSettings)}::HostDisconnect");
				return GenerateJsonResultError(NoHostConnectionError());
			}
			catch (Exception e)
			{
				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(UpdateHostAccessSettings)}");
				LogManager.PrxLog.WriteException(e);
				return GenerateJsonResult(e);
			}
		}
		#endregion

		/// <summary>
		/// Renders the effects dialog from the session HostSetting. A lost connection returns a
		/// JSON error.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult EffectsSettingsPopup()
		{
			try
			{
				if (HostConnectionActive())
				{
					return PartialView("~/Views/Controls/HostSettings/EffectsSettings.ascx", (Entity.Web.HostSetting) PrxContext.Current.HttpContext.Session["HOSTSETTINGS"]);
				}

				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(EffectsSettingsPopup)}::HostDisconnect");
				return GenerateJsonResultError(NoHostConnectionError());
			}
			catch (Exception e)
			{
				LogManager.PrxLog.WriteWarning($"{nameof(HostsController)}::{nameof(EffectsSettingsPopup)}");
				LogManager.PrxLog.WriteException(e);
				return GenerateJsonResult(e);
			}
		}
		#endregion
	}
}
