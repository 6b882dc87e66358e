/*
 * Exposes a COM object that answers account, authority, computer and token queries, either through
 * a remote REST and OpenID server or directly against LDAP domains and the local machine.
 * PIMInterface holds a write-once configuration. The first call that needs a backend reads it and
 * creates PIMWebInterface when serverURL is set, otherwise LocalMachineInterface, and keeps that
 * choice, so the configuration must be filled before the first query. The web backend sends
 * Basic-authorized GET requests to paths under serverURL and builds one PIMDiscoveryInformation
 * from it. ValidateToken and RefreshToken use that discovery data's endpoints through
 * IdentityModel to read user claims and exchange refresh tokens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Net;
using System.Net.Http;
using System.DirectoryServices;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Proxy.Identity.Log;
using Proxy.Identity.DirectoryServices;
using Proxy.Interface.Log;
using System.Security.Claims;
using System.Linq;
using IdentityModel;
using IdentityModel.Client;

namespace Proxy.Identity.PIMInterfaceLib
{
	/// <summary>
	/// ClassInterfaceType.None means no class interface is generated, so COM clients reach this
	/// object only through IPIMInterface2 and IPIMInterface; the Guid fixes its class identity.
	/// </summary>
	[ComVisible (true)]
	[ClassInterface (ClassInterfaceType.None)]
	[Guid ("F6323209-2910-11E2-A0AC-005056C00008")]   // F6323209-2910-11E2-A0AC-005056C00008
	public class PIMInterface : IPIMInterface2, IPIMInterface
	{
		#region IPIMInterface2 Members

		/// <summary>
		/// Common contract for the two backends; the public members near the end of the class
		/// forward to whichever one Impl created.
		/// </summary>
		private interface IPIMInterfaceImpl
		{
			string GetAccountAuthorities();
			string GetComputerAuthorities();
			PIMAccountCollection SearchForAccounts(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit);
			string GetDistinguishedNameForComputer(string Authority, string MachineName);
			string GetPIMOperationMode();
			string GetPIMPreferUPNname();
			string GetPIMRequireLDAPS();
			ProxySDKv10.IProxyNamedValues GetPIMSignonInfo();
			string GetMembershipsForComputer(string Authority, string MachineName);
			/// <summary>
			/// The web backend returns the server's discovery data and the local backend returns
			/// null, which GetUserInfoClaims and RefreshToken treat as having no token endpoints.
			/// </summary>
			PIMDiscoveryInformation GetDiscoveryInformation();
		}

		// needed for a default constructor
		private class PIMConfiguration : IPIMConfiguration
		{
			/// <summary>
			/// Each setting in this class is write-once: its setter throws when a value is already
			/// held, so a value cannot change after Impl has used it to choose a backend.
			/// </summary>
			private PIMLocalAccessFlags localAccessFlags_;
			private Uri serverURL_;
			private string PIMAPIClient_;
			private string PIMAPIKey_;

			public PIMConfiguration()
			{
				localAccessFlags_ = PIMLocalAccessFlags.None;
				serverURL_ = null;
			}

			/// <summary>
			/// Write-only; the sink goes straight to LogManager and is not stored on this
			/// configuration.
			/// </summary>
			public IParentDiagnosticLogSink Logger
			{
				set { LogManager.SetParentLogger(value); }
			}

			public PIMLocalAccessFlags localAccessFlags
			{
				get
				{
					return localAccessFlags_;
				}
				set
				{
					// None doubles as the unset state, so assigning None and then UseLDAPS
					// succeeds, but any assignment after UseLDAPS has been stored throws.
					if (localAccessFlags_ != PIMLocalAccessFlags.None)
						throw new Exception("PIMConfiguration::localAccessFlags may not be changed.");

					localAccessFlags_ = value;
				}
			}

			public string serverURL
			{
				get
				{
					// An unset URL reads back as an empty string; Impl tests this Length to pick
					// the backend.
					if (serverURL_ != null)
						return serverURL_.ToString();

					return "";
				}
				set
				{
					if (serverURL_ != null)
						throw new Exception("PIMConfiguration::serverURL may not be changed.");

					// A null or empty value is ignored without throwing and leaves the URL unset,
					// so the local backend is chosen later.
					if (value != null && value.Length > 0)
					{
						// don't allow URLs that don't end in a slash '/'
						if (value.Last<char>() != '/')
							value += "/";

						serverURL_ = new Uri(value);
					}
				}
			}

			public string PIMAPIClient
			{
				get
				{
					// A null value reads back as empty, so a Basic credential is still formed when
					// no client is set; PIMAPIKey behaves the same way.
					if (PIMAPIClient_ == null)
						return "";
					return PIMAPIClient_;
				}
				set
				{
					if (PIMAPIClient_ != null)
						throw new Exception("PIMConfiguration::PIMAPIClient may not be changed.");

					// Empty input is ignored and leaves the field settable.
					if (value != null && value.Length > 0)
						PIMAPIClient_ = value;
				}
			}

			public string PIMAPIKey
			{
				get
				{
					if (PIMAPIKey_ == null)
						return "";
					return PIMAPIKey_;
				}
				set
				{
					if (PIMAPIKey_ != null)
						throw new Exception("PIMConfiguration::PIMAPIKey may not be changed.");

					if (value != null && value.Length > 0)
						PIMAPIKey_ = value;
				}
			}
		}

		/// <summary>
		/// Get-only and assigned once in the constructor; callers fill in its settings through
		/// IPIMConfiguration.
		/// </summary>
		public IPIMConfiguration configuration { get; }

		/// <summary>
		/// Plain data holder returned by searches and ValidateToken; its parameterless constructor
		/// and public setters let Newtonsoft.Json fill it by property name from the web server's
		/// account list.
		/// </summary>
		public class PIMAccount : IPIMAccount
		{
			public PIMAccount() { }

			public PIMAccount(String Name, String Authority, String FriendlyName, String EmailAddress, String AccountID, bool IsGroup)
			{
				name = Name;
				authority = Authority;
				friendlyName = FriendlyName;
				emailAddress = EmailAddress;
				accountID = AccountID;
				isGroup = IsGroup;
			}

			public string name { get; set; }
			public String authority { get; set; }
			public String friendlyName { get; set; }
			public String emailAddress { get; set; }
			public String accountID { get; set; }
			public bool isGroup { get; set; }
		}

		/// <summary>
		/// List-backed collection handed to COM callers; Item and isItem accept either an account
		/// name or an integer position.
		/// </summary>
		public class PIMAccountCollection : IPIMAccountCollection, IEnumerable
		{
			public PIMAccountCollection() { accounts_ = new List<PIMAccount>(); }
			public PIMAccountCollection(IEnumerable<PIMAccount> Init)
			{
				accounts_ = new List<PIMAccount>(Init);
			}

			// support for foreach over the COLLECTION
			public IEnumerator _NewEnum()
			{
				return accounts_.GetEnumerator();
			}

			/* IPIMAccountCollection members */
			public IPIMAccount Item(Object varIndex)
			{
				// Lookup by name comes first: the index's string form is compared exactly and
				// case-sensitively with each name, and the first match is returned.
				var strIndex = varIndex.ToString();
				var match = accounts_.Find(
					delegate (PIMAccount account)
					{
						return account.name == strIndex;
					}
				);
				if (match != null)
					return match;

				// Only a boxed Int32 falls back to lookup by position. With three accounts, 2
				// returns the third account, while 3, -1, a long value, or the string "2" with no
				// matching name returns null.
				if (varIndex.GetType() == typeof(Int32))
				{
					Int32 i = (Int32)varIndex;
					if (i >= 0 && i < this.Count)
					{
						return accounts_[(int)varIndex];
					}
				}
				return null;
			}
			/// <summary>
			/// Uses the same two-step lookup as Item and reports whether an account would be found.
			/// </summary>
			public bool isItem(Object varIndex)
			{
				var strIndex = varIndex.ToString();
				if (accounts_.Find(
					delegate (PIMAccount account)
					{
						return account.name == strIndex;
					}
				) != null)
					return true;

				if (varIndex.GetType() == typeof(Int32))
				{
					Int32 i = (Int32)varIndex;
					if (i >= 0 && i < this.Count)
						return true;
				}
				return false;
			}
			public int Count
			{
				get
				{
					return accounts_.Count;
				}
			}
			/* ICollection Members */
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return accounts_.GetEnumerator();
			}

			/// <summary>
			/// No duplicate check; the search methods read Count after each Add to stop at
			/// SizeLimit.
			/// </summary>
			public void Add(PIMAccount item)
			{
				accounts_.Add(item);
			}

			public void Remove(PIMAccount item)
			{
				// PIMAccount does not override Equals, so this removes the first entry that is the
				// same object, not one with equal fields.
				accounts_.Remove(item);
			}

			/* implementation variables */
			List<PIMAccount> accounts_;
		}

		/// <summary>
		/// Backend used when serverURL is set. Each call creates a fresh WebClient, adds JSON and
		/// Basic authorization headers, and sends a GET to a path under serverURL. Failures are
		/// logged and rethrown to the caller.
		/// </summary>
		class PIMWebInterface : IPIMInterfaceImpl
		{
			/// <summary>
			/// Keeps the owning object's configuration, which also serves as the lock for
			/// discovery.
			/// </summary>
			public PIMWebInterface(IPIMConfiguration configuration)
			{
				pimconfiguration_ = configuration;
			}

			/// <summary>
			/// Stays null until a discovery attempt succeeds; a failed attempt leaves it null, so
			/// the next call tries again.
			/// </summary>
			private PIMDiscoveryInformation pimdiscoveryinfo_ = null;

			public PIMDiscoveryInformation GetDiscoveryInformation()
			{
				// Locking on the configuration makes concurrent first callers build a single
				// instance; the others wait while one discovery request runs.
				lock (pimconfiguration_)
				{
					if (pimdiscoveryinfo_ == null)
					{
						try
						{
							pimdiscoveryinfo_ = new PIMDiscoveryInformation(pimconfiguration_.serverURL);
						}
						catch (Exception e1)
						{
							LogManager.PrxLog.WriteWarning("PIMWebInterface::GetDiscoveryInformation failed on discovery");
							LogManager.PrxLog.WriteException(e1);
						}
					}
					return pimdiscoveryinfo_;
				}
			}

			/// <summary>
			/// Builds the Basic credential: client "app" with key "k1" gives "app:k1", which is
			/// UTF-8 encoded and then Base64 encoded to "YXBwOmsx".
			/// </summary>
			private static string EncodeCredential(string userName, string password)
			{
				Encoding enc = Encoding.UTF8;
				string s = String.Format("{0}:{1}", userName, password);
				return Convert.ToBase64String(enc.GetBytes(s));
			}

			// http://www.codeproject.com/Tips/704290/Calling-Rest-Service-Using-basic-Authentication
			private String ComputeAuthorizationHeaderValue()
			{
				// Recomputed for every request from the current configuration values.
				String result = "Basic " + PIMWebInterface.EncodeCredential(pimconfiguration_.PIMAPIClient, pimconfiguration_.PIMAPIKey);
				return result;
			}

			/// <summary>
			/// The server answers with a JSON string array, which is joined with commas:
			/// ["CORP","LAB"] becomes "CORP,LAB", and [] becomes "".
			/// </summary>
			public string GetAccountAuthorities()
			{
				string authorities = "";

				try
				{
					WebClient client = new WebClient();
					client.Encoding = Encoding.UTF8;
					client.Headers.Add("Content-Type", "application/json");
					client.Headers.Add("Authorization", this.ComputeAuthorizationHeaderValue());
					string searchURL = pimconfiguration_.serverURL;
					searchURL += "api/AccountAuthorities";

					// DownloadString decodes the body with client.Encoding; a body that is not a
					// string array makes DeserializeObject throw, and the exception is logged and
					// rethrown.
					List<string> responses = JsonConvert.DeserializeObject<List<string>>(client.DownloadString(searchURL));

					foreach (string response in responses)
					{
						if (authorities.Length > 0) authorities += ",";

						authorities += response;
					}
				}
				catch (Exception e1)
				{
					LogManager.PrxLog.WriteWarning("PIMWebInterface::PIMWebInterface::GetAccountAuthorities");
					LogManager.PrxLog.WriteException(e1);
					// A bare throw keeps the original stack; the public accountAuthorities getter
					// converts the exception for COM.
					throw;
				}

				LogManager.PrxLog.WriteInfo("GetAccountAuthorities returning '{0}'", authorities);
				return authorities;
			}

			/// <summary>
			/// Same request and joining as GetAccountAuthorities, against the ComputerAuthorities
			/// path.
			/// </summary>
			public string GetComputerAuthorities()
			{
				string authorities = "";

				try
				{
					WebClient client = new WebClient();
					client.Encoding = Encoding.UTF8;
					client.Headers.Add("Content-Type", "application/json");
					client.Headers.Add("Authorization", this.ComputeAuthorizationHeaderValue());
					string searchURL = pimconfiguration_.serverURL;
					searchURL += "api/ComputerAuthorities";

					List<string> responses = JsonConvert.DeserializeObject<List<string>>(client.DownloadString(searchURL));

					foreach (string response in responses)
					{
						if (authorities.Length > 0) authorities += ",";

						authorities += response;
					}
				}
				catch (Exception e1)
				{
					LogManager.PrxLog.WriteWarning("PIMWebInterface::PIMWebInterface::GetComputerAuthorities");
					LogManager.PrxLog.WriteException(e1);
					throw;
				}

				LogManager.PrxLog.WriteInfo("GetComputerAuthorities returning '{0}'", authorities);
				return authorities;
			}

			public PIMAccountCollection SearchForAccounts(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit)
			{
				try
				{
					WebClient client = new WebClient();
					client.Encoding = Encoding.UTF8;
					client.Headers.Add("Content-Type", "application/json");
					client.Headers.Add("Authorization", this.ComputeAuthorizationHeaderValue());
					string searchURL = pimconfiguration_.serverURL;
					// Authority and SearchText are URL-encoded before formatting, while Flags and
					// SizeLimit are inserted through their ToString forms; SizeLimit is not
					// range-checked here, unlike in the local backend.
					searchURL += "api/SearchForAccounts?Authority={0}&SearchText={1}&Flags={2}&SizeLimit={3}";

					// WebUtility.UrlEncode turns spaces into '+' and reserved characters into %XX,
					// so "a b&c" becomes "a+b%26c".
					Authority = WebUtility.UrlEncode(Authority);
					SearchText = WebUtility.UrlEncode(SearchText);

					searchURL = String.Format(searchURL, Authority, SearchText, Flags, SizeLimit);

					// The JSON array of account objects is deserialized directly into PIMAccount
					// instances and wrapped in a new collection.
					return new PIMAccountCollection(JsonConvert.DeserializeObject<List<PIMAccount>>(client.DownloadString(searchURL)));
				}
				catch (Exception e1)
				{
					LogManager.PrxLog.WriteWarning("PIMWebInterface::PIMWebInterface::SearchForAccounts");
					LogManager.PrxLog.WriteException(e1);
					throw;
				}
			}

			public string GetDistinguishedNameForComputer(string Authority, string MachineName)
			{
				try
				{
					WebClient client = new WebClient();
					client.Encoding = Encoding.UTF8;
					client.Headers.Add("Content-Type", "application/json");
					client.Headers.Add("Authorization", this.ComputeAuthorizationHeaderValue());
					string searchURL = pimconfiguration_.serverURL;
					searchURL += "api/DistinguishedNameForComputer?Authority={0}&MachineName={1}";

					Authority = WebUtility.UrlEncode(Authority);
					MachineName = WebUtility.UrlEncode(MachineName);

					searchURL = String.Format(searchURL, Authority, MachineName);

					string retVal = client.DownloadString(searchURL);
					// The body is a JSON string literal, so its surrounding quotes are trimmed:
					// "\"CN=PC1,OU=X\"" becomes CN=PC1,OU=X. Escape sequences inside the string
					// are not decoded.
					retVal = retVal.Trim(new char[] { '\"' });
					return retVal;
				}
				catch (Exception e1)
				{
					LogManager.PrxLog.WriteWarning("PIMWebInterface::PIMWebInterface::GetDistinguishedNameForComputer");
					LogManager.PrxLog.WriteException(e1);
					throw;
				}
			}

			/// <summary>
			/// Reads the value from the shared discovery data. Missing discovery data, a null value
			/// or an empty value each raise a COMException with the given code, which the catch
			/// below logs and rethrows unchanged.
			/// </summary>
			public string GetPIMOperationMode()
			{
				try
				{
					PIMDiscoveryInformation disco = GetDiscoveryInformation();
					if (disco == null)
						throw new COMException("GetPIMOperationMode has no discovery information (pimdiscoveryinfo_ == null)", -2147467262);
					if (disco._PIMOperationMode == null)
						throw new COMException("GetPIMOperationMode has no discovery information (pimdiscoveryinfo_._PIMOperationMode == null)", -2147467262);
					if (disco._PIMOperationMode == "")
						throw new COMException("GetPIMOperationMode has no discovery information (pimdiscoveryinfo_._PIMOperationMode == '')", -2147467262);

					LogManager.PrxLog.WriteInfo("GetPIMOperationMode returning '{0}'", disco._PIMOperationMode);
					return disco._PIMOperationMode;
				}
				catch (Exception e1)
				{
					LogManager.PrxLog.WriteWarning("PIMWebInterface::PIMWebInterface::GetPIMOperationMode");
					LogManager.PrxLog.WriteException(e1);
					throw;
				}
			}

			/// <summary>
			/// Same checks and flow as GetPIMOperationMode, for the UPN preference value.
			/// </summary>
			public string GetPIMPreferUPNname()
			{
				try
				{
					PIMDiscoveryInformation disco = GetDiscoveryInformation();
					if (disco == null)
						throw new COMException("GetPIMPreferUPNname has no discovery information (pimdiscoveryinfo_ == null)", -2147467262);
					if (disco._PIMPreferUPNname == null)
						throw new COMException("GetPIMPreferUPNname has no discovery information (pimdiscoveryinfo_._PIMPreferUPNname == null)", -2147467262);
					if (disco._PIMPreferUPNname == "")
						throw new COMException("GetPIMPreferUPNname has no discovery information (pimdiscoveryinfo_._PIMPreferUPNname == '')", -2147467262);

					LogManager.PrxLog.WriteInfo("GetPIMPreferUPNname returning '{0}'", disco._PIMPreferUPNname);
					return disco._PIMPreferUPNname;
				}
				catch (Exception e1)
				{
					LogManager.PrxLog.WriteWarning("PIMWebInterface::PIMWebInterface::GetPIMPreferUPNname");
					LogManager.PrxLog.WriteException(e1);
					throw;
				}
			}

			/// <summary>
			/// Same checks and flow as GetPIMOperationMode, for the LDAPS requirement value.
			/// </summary>
			public string GetPIMRequireLDAPS()
			{
				try
				{
					PIMDiscoveryInformation disco = GetDiscoveryInformation();
					if (disco == null)
						throw new COMException("GetPIMRequireLDAPS has no discovery information (pimdiscoveryinfo_ == null)", -2147467262);
					if (disco._PIMRequireLDAPS == null)
						throw new COMException("GetPIMRequireLDAPS has no discovery information (pimdiscoveryinfo_._PIMRequireLDAPS == null)", -2147467262);
					if (disco._PIMRequireLDAPS == "")
						throw new COMException("GetPIMRequireLDAPS has no discovery information (pimdiscoveryinfo_._PIMRequireLDAPS == '')", -2147467262);

					LogManager.PrxLog.WriteInfo("GetPIMRequireLDAPS returning '{0}'", disco._PIMRequireLDAPS);
					return disco._PIMRequireLDAPS;
				}
				catch (Exception e1)
				{
					LogManager.PrxLog.WriteWarning("PIMWebInterface::PIMWebInterface::GetPIMRequireLDAPS");
					LogManager.PrxLog.WriteException(e1);
					throw;
				}
			}

			/// <summary>
			/// Copies each key and value of disco.Json into a new ProxyNamedValues, converting each
			/// value with ToString; only missing discovery data is treated as an error.
			/// </summary>
			public ProxySDKv10.IProxyNamedValues GetPIMSignonInfo()
			{
				try
				{
                    PIMDiscoveryInformation disco = GetDiscoveryInformation();
					if (disco == null)
						throw new COMException("GetPIMSignonInfo has no discovery information (pimdiscoveryinfo_ == null)", -2147467262);

					ProxySDKv10.ProxyNamedValues values = new ProxySDKv10.ProxyNamedValues();
					// Entries are added through the edit interface, and the same object is
					// returned as the read interface.
					ProxySDKv10.IProxyNamedValuesEdit value_edit = (ProxySDKv10.IProxyNamedValuesEdit)values;
					foreach (var kvp in disco.Json)
					{
						value_edit.Add(kvp.Key, kvp.Value.ToString());
					}
					LogManager.PrxLog.WriteInfo("GetPIMSignonInfo returning {0} values", value_edit.Count);
					return value_edit;
				}
				catch (Exception e1)
				{
					LogManager.PrxLog.WriteWarning("PIMWebInterface::PIMWebInterface::GetPIMSignonInfo");
					LogManager.PrxLog.WriteException(e1);
					throw;
				}
			}

			/// <summary>
			/// Same request shape as GetDistinguishedNameForComputer; the quote-trimmed response is
			/// returned as the server formats it.
			/// </summary>
			public string GetMembershipsForComputer(string Authority, string MachineName)
			{
				try
				{
					WebClient client = new WebClient();
					client.Encoding = Encoding.UTF8;
					client.Headers.Add("Content-Type", "application/json");
					client.Headers.Add("Authorization", this.ComputeAuthorizationHeaderValue());
					string searchURL = pimconfiguration_.serverURL;
					searchURL += "api/MembershipsForComputer?Authority={0}&MachineName={1}";

					Authority = WebUtility.UrlEncode(Authority);
					MachineName = WebUtility.UrlEncode(MachineName);

					searchURL = String.Format(searchURL, Authority, MachineName);

					string retVal = client.DownloadString(searchURL);
					retVal = retVal.Trim(new char[] { '\"' });
					return retVal;
				}
				catch (Exception e1)
				{
					LogManager.PrxLog.WriteWarning("PIMWebInterface::PIMWebInterface::GetMembershipsForComputer");
					LogManager.PrxLog.WriteException(e1);
					throw;
				}
			}

			/// <summary>
			/// Shared with the owning PIMInterface and used as the discovery lock.
			/// </summary>
			private IPIMConfiguration pimconfiguration_;
		}

		/// <summary>
		/// Separators for authority strings of the form "NETBIOS (dns.name)", the format
		/// GetAllAuthorities produces.
		/// </summary>
		private static char[] parens = new char[] { '(', ')' };

		/// <summary>
		/// Backend used when no serverURL is set. Domain authorities are searched over LDAP through
		/// LDAPSearcher, and the machine's own accounts through LocalSearcher. Both searchers are
		/// created on first use and kept. Search and lookup failures are logged and turned into
		/// empty or partial results.
		/// </summary>
		class LocalMachineInterface : IPIMInterfaceImpl
		{
			public LocalMachineInterface(PIMLocalAccessFlags LocalAccessFlags)
			{
				localAccessFlags_ = LocalAccessFlags;
			}

			/// <summary>
			/// There is no discovery data locally, so token validation and refresh find null and
			/// fail.
			/// </summary>
			public PIMDiscoveryInformation GetDiscoveryInformation()
			{
				return null;
			}

			public string GetAccountAuthorities()
			{
				return GetAllAuthorities();
			}

			public string GetComputerAuthorities()
			{
				return GetAllAuthorities();
			}

			/// <summary>
			/// Lists each domain as "key (value)" from DomainHash, then the local machine name
			/// last. One domain CORP mapped to corp.example.com on machine PC1 gives "CORP
			/// (corp.example.com),PC1"; with no domains the result is just the machine name.
			/// </summary>
			private string GetAllAuthorities()
			{
				string authorities = String.Empty;

				foreach (string auth in ldapSearcher.DomainHash.Keys)
				{
					if (String.IsNullOrEmpty(authorities) == false)
						authorities += ",";

					authorities += auth + " (" + ldapSearcher.DomainHash[auth] + ")";
				}

				if (String.IsNullOrEmpty(authorities) == false)
					authorities += ",";

				authorities += localSearcher.MachineName;

				return authorities;
			}

			private LocalSearcher localSearcher
			{
				get
				{
					// Created on first use and reused for the life of this backend.
					if (localSearcher_ == null)
					{
						localSearcher_ = new LocalSearcher();
					}
					return localSearcher_;
				}
			}

			private LDAPSearcher ldapSearcher
			{
				get
				{
					if (ldapSearcher_ == null)
					{
						// The LDAPS choice is read from the flags once, when the searcher is
						// created.
						ldapSearcher_ = new LDAPSearcher((localAccessFlags_ & PIMLocalAccessFlags.UseLDAPS) != 0);
					}
					return ldapSearcher_;
				}
			}

			/// <summary>
			/// Splits on either parenthesis: "CORP (corp.example.com)" gives the pieces "CORP ",
			/// "corp.example.com" and "", so netBIOSName is "CORP" and dnsName is
			/// "corp.example.com". "PC1" gives one piece, and dnsName keeps the empty value its
			/// caller set.
			/// </summary>
			private void ParseAuthority(String Authority, ref String netBIOSName, ref String dnsName)
			{
				String[] pieces = Authority.Split(parens);

				netBIOSName = pieces[0].Trim(new char[] { ' ' });
				if (pieces.Length > 1)
				{
					dnsName = pieces[1].Trim(new char[] { ' ' });
				}
			}

			public PIMAccountCollection SearchForAccounts(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit)
			{
				// A SizeLimit of 0 means MAX_LIMIT; any other value outside 1..MAX_LIMIT, such as
				// -5, throws before any search, and the exception is not caught here.
				if (SizeLimit == 0)
					SizeLimit = SearchConstants.MAX_LIMIT;
				else if (SizeLimit < 1 || SizeLimit > SearchConstants.MAX_LIMIT)
					throw new Exception("Limit " + SizeLimit.ToString() + " out of bounds.");

				PIMAccountCollection accounts = new PIMAccountCollection();
				bool bUseLDAPS = (localAccessFlags_ & PIMLocalAccessFlags.UseLDAPS) != 0;
				String netBIOSName = "";
				String dnsName = "";

				ParseAuthority(Authority, ref netBIOSName, ref dnsName);

				LogManager.PrxLog.WriteInfo("LocalMachineInterface::SearchForAccounts('{0}', '{1}', {2}, {3}) NetBIOS={4}, DNS={5}",
					Authority, SearchText, Flags.ToString(), SizeLimit, netBIOSName, dnsName);

				/***
				 * if we have a dns name, we are suppose to search for users on the dns name rather then netbios name
				 * uses https://technet.microsoft.com/en-us/library/ee198831.aspx for documentation
				 */

				if (String.IsNullOrEmpty(dnsName) == false)
				{
					// A DNS part marks a domain authority searched over LDAP. The result
					// collections are declared outside the try so the finally block can dispose
					// them even when reading a row throws.
					SearchResultCollection result = null;
					SearchResultCollection result2 = null;

					try
					{
						// Groups are gathered before users. When both flags are set and groups
						// reach the limit, no users are added: with SizeLimit 10 and 10 matching
						// groups, only groups are returned.
						if ((int)(Flags & PIMSearchFlags.Groups) != 0)
						{
							result2 = ldapSearcher.SearchGroup(dnsName, SearchText, netBIOSName, bUseLDAPS, SizeLimit);
							if (result2 != null)
							{
								if (SizeLimit == 0 || accounts.Count < SizeLimit)
								{
									foreach (SearchResult searchResult in result2)
									{
										PIMAccount account = new PIMAccount();

										account.isGroup = true;
										// Group names are qualified as NETBIOS\name. A missing
										// mail value falls back to empty, but a missing name or
										// objectsid throws, which ends the whole search in the
										// outer catch and keeps the accounts gathered so far.
										account.name = netBIOSName + @"\" + searchResult.Properties["name"][0].ToString();
										account.friendlyName = searchResult.Properties["name"][0].ToString();
										try
										{
											account.emailAddress = searchResult.Properties["mail"][0].ToString();
										}
										catch (Exception)
										{
											account.emailAddress = string.Empty;
										}
										// objectsid holds the binary SID; SecurityIdentifier
										// renders it in its S-1-... text form.
										account.accountID = new System.Security.Principal.SecurityIdentifier((byte[])searchResult.Properties["objectsid"][0], 0).ToString();
										account.authority = Authority;
										accounts.Add(account);

										// Checked after each Add, so the total across both passes
										// never exceeds SizeLimit.
										if (accounts.Count >= SizeLimit)
											break;
									}
								}
							}
						}

						if ((int)(Flags & PIMSearchFlags.Users) != 0)
						{
							result = ldapSearcher.SearchUser(dnsName, SearchText, netBIOSName, bUseLDAPS, SizeLimit);
							if (result != null)
							{
								if (SizeLimit == 0 || accounts.Count < SizeLimit)
								{
									foreach (SearchResult searchResult in result)
									{
										PIMAccount account = new PIMAccount();
										string sAMAccountName = searchResult.Properties["samaccountname"][0].ToString();

										// I don't think Windows has correctly implemented the fallbacks, we have to do it ourselves
										// PreferSAMAccountName flag isn't working AT ALL, so we have to hack it in from the application level
										if ((localAccessFlags_ & PIMLocalAccessFlags.PreferSAMAccountName) != 0)
										{
											// With PreferSAMAccountName set, the name is always
											// NETBIOS\sAMAccountName; otherwise the UPN is used,
											// and this form serves only when the entry has no
											// userprincipalname.
											account.name = netBIOSName + @"\" + sAMAccountName;
										}
										else
										{
											try
											{
												account.name = searchResult.Properties["userprincipalname"][0].ToString();
											}
											catch (Exception)
											{
												account.name = netBIOSName + @"\" + sAMAccountName;
											}
										}

										// The friendly name falls back from displayname to cn to
										// the account name, so it is never empty.
										string sFriendlyName = string.Empty;

										try
										{
											sFriendlyName = searchResult.Properties["displayname"][0].ToString();
										}
										catch (Exception)
										{
											// empty, just cause I don't like things in the big ass catch block at the end
										}
										if (String.IsNullOrEmpty(sFriendlyName))
										{
											try
											{
												sFriendlyName = searchResult.Properties["cn"][0].ToString();
											}
											catch (Exception)
											{
												// empty, just cause I don't like things in the big ass catch block at the end
											}
										}
										if (String.IsNullOrEmpty(sFriendlyName))
											sFriendlyName = account.name;

										account.friendlyName = sFriendlyName;
										try
										{
											account.emailAddress = searchResult.Properties["mail"][0].ToString();
										}
										catch (Exception)
										{
											account.emailAddress = string.Empty;
										}
										try
										{
											// Unlike the group pass, a missing or unreadable SID
											// gives an empty accountID instead of ending the
											// search.
											account.accountID = new System.Security.Principal.SecurityIdentifier((byte[])searchResult.Properties["objectsid"][0], 0).ToString();
										}
										catch (Exception)
										{
											account.accountID = string.Empty;
										}
										account.authority = Authority;
										accounts.Add(account);

										if (accounts.Count >= SizeLimit)
											break;
									}
								}
							}
						}
					}
					catch (Exception e1)
					{
						// The error is logged and not rethrown, so the caller gets whatever was
						// collected, possibly nothing, with no sign of the failure.
						LogManager.PrxLog.WriteWarning("LocalMachineInterface::SearchForAccounts");
						LogManager.PrxLog.WriteException(e1);
					}
					finally
					{
						// Disposing each SearchResultCollection releases the directory search
						// resources it holds.
						if (result2 != null)
						{
							result2.Dispose();
							result2 = null;
						}
						if (result != null)
						{
							result.Dispose();
							result = null;
						}
					}
				}
				else
				{
					// Without a DNS part, the authority is treated as the local machine. Names are
					// qualified with the machine name, and friendlyName repeats the qualified
					// name.
					List<DirectoryEntry> groupAccounts = null;
					List<DirectoryEntry> userAccounts = null;

					try
					{
						if ((int)(Flags & PIMSearchFlags.Groups) != 0)
						{
							// Same groups-first order and SizeLimit cut-off as the LDAP branch.
							groupAccounts = localSearcher.SearchGroup(SearchText, SizeLimit);
							if (groupAccounts != null)
							{
								if (SizeLimit == 0 ||
									accounts.Count < SizeLimit)
								{
									foreach (DirectoryEntry user in groupAccounts)
									{
										PIMAccount account = new PIMAccount();

										account.name = localSearcher.MachineName + @"\" + user.Properties["name"][0].ToString();
										account.friendlyName = account.name;
										account.accountID = new System.Security.Principal.SecurityIdentifier((byte[])user.Properties["objectsid"][0], 0).ToString();
										// The authority is recorded exactly as the caller passed
										// it.
										account.authority = Authority;
										accounts.Add(account);

										if (accounts.Count >= SizeLimit)
											break;
									}
								}
							}
						}

						if ((int)(Flags & PIMSearchFlags.Users) != 0)
						{
							userAccounts = localSearcher.SearchUser(SearchText, SizeLimit);
							if (userAccounts != null)
							{
								if (SizeLimit == 0 ||
									accounts.Count < SizeLimit)
								{
									foreach (DirectoryEntry user in userAccounts)
									{
										PIMAccount account = new PIMAccount();

										account.name = localSearcher.MachineName + @"\" + user.Properties["name"][0].ToString();
										account.friendlyName = account.name;
										account.accountID = new System.Security.Principal.SecurityIdentifier((byte[])user.Properties["objectsid"][0], 0).ToString();
										account.authority = Authority;
										accounts.Add(account);

										if (accounts.Count >= SizeLimit)
											break;
									}
								}
							}
						}
					}
					catch (Exception e1)
					{
						LogManager.PrxLog.WriteWarning("LocalMachineInterface::SearchForAccounts");
						LogManager.PrxLog.WriteException(e1);
					}
				}
				return accounts;
			}

			public string GetDistinguishedNameForComputer(string Authority, string MachineName)
			{
				string retVal = "";

				try
				{
					String netBIOSName = "";
					String dnsName = "";

					ParseAuthority(Authority, ref netBIOSName, ref dnsName);

					using (DirectoryEntry startingPoint =
						new DirectoryEntry("LDAP://" + netBIOSName))
					{
						// UseLDAPS adds SecureSocketsLayer to the bind flags; both choices request
						// Secure authentication and allow a read-only server.
						startingPoint.AuthenticationType = ((localAccessFlags_ & PIMLocalAccessFlags.UseLDAPS) != 0 ?
							System.DirectoryServices.AuthenticationTypes.Secure | System.DirectoryServices.AuthenticationTypes.SecureSocketsLayer | System.DirectoryServices.AuthenticationTypes.ReadonlyServer :
							System.DirectoryServices.AuthenticationTypes.Secure | System.DirectoryServices.AuthenticationTypes.ReadonlyServer);

						using (System.DirectoryServices.DirectorySearcher searcher =
							new System.DirectoryServices.DirectorySearcher(startingPoint))
						{
							searcher.PropertiesToLoad.AddRange(new String[] { "distinguishedName" });
							// MachineName is escaped by LDAPSearcher before it goes into the
							// filter. FindOne returns the first match or null, and null leaves the
							// result empty.
							String searchString = String.Format(@"( &(objectCategory=Computer)(name={0}))", ldapSearcher.EscapeInputString(MachineName));

							searcher.Filter = searchString;
							searcher.SearchScope = SearchScope.Subtree;
							searcher.SizeLimit = 25;

							SearchResult result = searcher.FindOne();
							if (result != null)
							{
								retVal = result.Properties["distinguishedName"][0].ToString();
							}
						}
					}
				}
				catch (Exception e1)
				{
					LogManager.PrxLog.WriteWarning("LocalMachineInterface::GetDistinguishedNameForComputer");
					LogManager.PrxLog.WriteException(e1);
				}
				// Any failure, including a domain that cannot be reached, is logged and reported
				// as an empty string.
				return retVal;
			}

			/// <summary>
			/// Local mode reports fixed values: operation mode "domain", UPN preference "True" and
			/// LDAPS requirement "False", regardless of the configured flags.
			/// </summary>
			public string GetPIMOperationMode()
			{
				return "domain";
			}

			public string GetPIMPreferUPNname()
			{
				return "True";
			}

			public string GetPIMRequireLDAPS()
			{
				return "False";
			}

			/// <summary>
			/// Sign-on data comes only from a discovery server, so local mode logs an error and
			/// always throws a COMException.
			/// </summary>
			public ProxySDKv10.IProxyNamedValues GetPIMSignonInfo()
			{
				LogManager.PrxLog.WriteError("LocalMachineInterface::GetPIMSignonInfo no one should be calling this!");
				throw new COMException("ERROR in GetPIMSignonInfo", -2147467263);
			}

			/// <summary>
			/// Uses the same bind and filter as GetDistinguishedNameForComputer but loads memberOf.
			/// Two groups give "CN=A,...;CN=B,...", and no match or no groups gives "".
			/// </summary>
			public string GetMembershipsForComputer(string Authority, string MachineName)
			{
				string retVal = "";

				try
				{
					String netBIOSName = "";
					String dnsName = "";

					ParseAuthority(Authority, ref netBIOSName, ref dnsName);

					using (DirectoryEntry startingPoint =
						new DirectoryEntry("LDAP://" + netBIOSName))
					{
						startingPoint.AuthenticationType = ((localAccessFlags_ & PIMLocalAccessFlags.UseLDAPS) != 0 ?
							System.DirectoryServices.AuthenticationTypes.Secure | System.DirectoryServices.AuthenticationTypes.SecureSocketsLayer | System.DirectoryServices.AuthenticationTypes.ReadonlyServer :
							System.DirectoryServices.AuthenticationTypes.Secure | System.DirectoryServices.AuthenticationTypes.ReadonlyServer);

						using (System.DirectoryServices.DirectorySearcher searcher =
							new System.DirectoryServices.DirectorySearcher(startingPoint))
						{
							// Retrieve all groups desired
							searcher.PropertiesToLoad.AddRange(new String[] { "memberOf" });
							String searchString = String.Format(@"( &(objectCategory=Computer)(name={0}))", ldapSearcher.EscapeInputString(MachineName));

							searcher.Filter = searchString;
							searcher.SearchScope = SearchScope.Subtree;
							searcher.SizeLimit = 25;

							SearchResult result = searcher.FindOne();
							if (result != null)
							{
								// the memberOf strings
								bool first = false;
								// first becomes true after each value is appended, so the
								// separator goes before every value except the first.
								foreach (string member in result.Properties["memberOf"])
								{
									if (first == true)
									{
										retVal += ";";
									}
									retVal += member.ToString();
									first = true;
								}
							}
						}
					}
				}
				catch (Exception e1)
				{
					LogManager.PrxLog.WriteWarning("LocalMachineInterface::GetMembershipsForComputer");
					LogManager.PrxLog.WriteException(e1);
				}
				return retVal;
			}

			private PIMLocalAccessFlags localAccessFlags_;
			private LocalSearcher localSearcher_;
			private LDAPSearcher ldapSearcher_;
		}

		/// <summary>
		/// Chosen once by Impl and never replaced; settings made after that choice do not change
		/// the backend.
		/// </summary>
		private IPIMInterfaceImpl impl_;
		private object syncImpl_ = new object();

		private IPIMInterfaceImpl Impl
		{
			get
			{
				if (impl_ == null)
				{
					lock (syncImpl_)
					{
						if (impl_ == null)
						{
							if (configuration.serverURL.Length > 0)
								impl_ = new PIMWebInterface(configuration);
							else
								impl_ = new LocalMachineInterface(configuration.localAccessFlags);
						}
					}
				}
				return impl_;
			}
		}

		/// <summary>
		/// Starts with an unset configuration, so the backend is decided only after callers fill it
		/// in and make a first query.
		/// </summary>
		public PIMInterface()
		{
			configuration = new PIMConfiguration();
		}

		public string GetMembershipsForComputer(string Authority, string MachineName)
		{
			// Forwards without translating exceptions: web failures reach COM as rethrown, while
			// local failures come back as "".
			return Impl.GetMembershipsForComputer(Authority, MachineName);
		}

		/// <summary>
		/// COMExceptions from the backend keep their HRESULT; any other exception reaches COM
		/// clients as a new COMException carrying only its message.
		/// </summary>
		public string accountAuthorities
		{
			get
			{
				try
				{
					return Impl.GetAccountAuthorities();
				}
				catch (COMException)
				{
					// rethrow any direct COM exceptions
					throw;
				}
				catch (Exception e) { throw new COMException(e.Message); } // yes, this drops the original exception package
			}
		}	// get accountAuthorities()

		/// <summary>
		/// Same exception mapping as accountAuthorities, for the computer list.
		/// </summary>
		public string computerAuthorities
		{
			get
			{
				try
				{
					return Impl.GetComputerAuthorities();
				}
				catch (COMException)
				{
					// rethrow any direct COM exceptions
					throw;
				}
				catch (Exception e) { throw new COMException(e.Message); } // yes, this drops the original exception package
			}
		}	// get computerAuthorities()

		// This will return an IPIMAccountCollection object
		public IPIMAccountCollection SearchForAccounts(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit)
		{
			// Returns the concrete collection through its COM interface; out-of-range limits in
			// local mode and web failures propagate from here.
			return Impl.SearchForAccounts(Authority, SearchText, Flags, SizeLimit);
		}

		public string GetDistinguishedNameForComputer(string Authority, string MachineName)
		{
			return Impl.GetDistinguishedNameForComputer(Authority, MachineName);
		}

		/// <summary>
		/// Exposed as properties despite their method-like names; the first read in web mode can
		/// trigger discovery.
		/// </summary>
		public string GetPIMOperationMode { get { return Impl.GetPIMOperationMode(); } }
		public string GetPIMPreferUPNname { get { return Impl.GetPIMPreferUPNname(); } }
		public string GetPIMRequireLDAPS { get { return Impl.GetPIMRequireLDAPS(); } }
		/// <summary>
		/// Both backends here either return a set or throw, so this check only guards against a
		/// null result from the backend.
		/// </summary>
		public ProxySDKv10.IProxyNamedValues GetPIMSignonInfo()
		{
			var retVal = Impl.GetPIMSignonInfo();
			if (retVal == null)
			{
				throw new COMException("ERROR in GetPIMSignonInfo");
			}
			return retVal;
		}

		/// <summary>
		/// Logs only whether a token is present, so token values never reach the log.
		/// </summary>
		private static string DescribeToken(String token)
		{
			return String.IsNullOrEmpty(token) ? "<none>" : "<redacted>";
		}

		/// <summary>
		/// Tries the access token against the userinfo endpoint first. If that yields no claims, it
		/// exchanges the refresh token for a new access token and tries again. The claims are then
		/// mapped to a PIMAccount, and the groups claim is returned separately.
		/// </summary>
		public IPIMAccount ValidateToken(String accessToken, String refreshToken, out String groupMemberships)
		{
			IEnumerable<Claim> claims = null;
			LogManager.PrxLog.WriteInfo("ValidateToken(access={0}, refresh={1})", DescribeToken(accessToken), DescribeToken(refreshToken));
			if (accessToken != null && accessToken.Length > 0)
			{
				try
				{
					// .Result blocks until the userinfo call finishes; any exception arrives
					// wrapped in an AggregateException, is only logged, and leaves claims null.
					claims = GetUserInfoClaims(accessToken).Result;
				}
				catch (Exception ex)
				{
					LogManager.PrxLog.WriteException(ex);
				}
				if (claims == null)
				{
					LogManager.PrxLog.WriteWarning("ValidateToken(access={0}) failed", DescribeToken(accessToken));
				}
			}
			if (claims == null && refreshToken != null && refreshToken.Length > 0)
			{
				try
				{
					// THIS MUCKS WITH THE INCOMING DATA TO BEGIN WITH.  GRRR
					string newRefreshToken;
					// Only the new access token is used; the new refresh token stays in a local
					// and is not returned to the caller.
					accessToken = RefreshToken(refreshToken, out newRefreshToken);
					LogManager.PrxLog.WriteInfo("ValidateToken used refreshToken to get new accessToken={0}", DescribeToken(accessToken));

					claims = GetUserInfoClaims(accessToken).Result;
				}
				catch (Exception ex)
				{
					LogManager.PrxLog.WriteException(ex);
				}
				if (claims == null)
				{
					LogManager.PrxLog.WriteWarning("ValidateToken(refresh={0}) failed", DescribeToken(refreshToken));
				}
			}
			if (claims == null)
			{
				groupMemberships = "";
				// groupMemberships is an out parameter, so it must be assigned before throwing.
				throw new COMException("UserInfo claims is null - invalid token", -1978924580);
			}

			String accountID = "";
			String authority = "";
			String name = "";
			String friendlyName = "";
			String emailAddress = "";
			groupMemberships = "";
			// Claims are matched by exact type string; when a type repeats, the last value wins,
			// so two groups claims leave only the second.
			foreach (var claim in claims)
			{
				if (claim.Type == "sub")
				{
					accountID = claim.Value;
				}
				else if (claim.Type == "name")
				{
					name = claim.Value;
				}
				else if (claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress")
				{
					emailAddress = claim.Value;
				}
				else if (claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")
				{
					friendlyName = claim.Value;
				}
				else if (claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/groups")
				{
					groupMemberships = claim.Value;
				}
				else if (claim.Type == "PIMauthority")
				{
					authority = claim.Value;
				}
			}
			// you need to have at least an accountID and a authority
			if (String.IsNullOrWhiteSpace(accountID) || String.IsNullOrWhiteSpace(authority))
			{
				throw new COMException("AccountID or Authority is blank - invalid data", -1978924580);
			}

			// The account is always built with isGroup false; name, friendlyName and emailAddress
			// stay empty when their claims are absent.
			return new PIMAccount(name, authority, friendlyName, emailAddress, accountID, false);
		}

		public String RefreshToken(String refreshTokenIn, out String refreshTokenOut)
		{
			// Blocks on the exchange and splits the pair: Item1, the new access token, is
			// returned, and Item2, the new refresh token, goes to the out parameter.
			var result = RefreshToken(refreshTokenIn).Result;
			refreshTokenOut = result.Item2;
			return result.Item1;
		}
		public async Task<Tuple<String, String> > RefreshTokenAsync(String refreshTokenIn)
		{
			// Async form that yields the (access, refresh) pair; it yields null when there is no
			// discovery data, as in local mode.
			return await RefreshToken(refreshTokenIn);
		}
		private async Task<IEnumerable<Claim>> GetUserInfoClaims(String token)
		{
			// Returns null when there is no discovery data or the server reports an error, which
			// sends ValidateToken to its refresh path.
			var info = Impl.GetDiscoveryInformation();
			if (info == null)
			{
				LogManager.PrxLog.WriteInfo("GetUserInfoClaims: error! DiscoveryInfo == null with server={0}", configuration.serverURL);
				return null;
			}
			// A new UserInfoClient per call sends the access token to the userinfo endpoint taken
			// from discovery.
			var response = await new IdentityModel.Client.UserInfoClient(info._UserInfoEndpoint).GetAsync(token);
			if (response.IsError)
			{
				LogManager.PrxLog.WriteError("GetUserInfoClaims: error! Type={1} Error={0}", response.Error, response.ErrorType);
				LogManager.PrxLog.WriteError("GetUserInfoClaims: Endpoint={0} token={1}", info._UserInfoEndpoint, DescribeToken(token));
				if (response.Json != null)
					LogManager.PrxLog.WriteError("GetUserInfoClaims: JSON = {0}", response.Json.ToString());
				return null;
			}
			foreach (var c in response.Claims)
			{
				// Each claim's type and value is logged at info level.
				LogManager.PrxLog.WriteInfo("Claim({0}) => {1}", c.Type, c.Value);
			}
			return response.Claims;
		}

		private async Task<Tuple<String, String> > RefreshToken(String token)
		{
			// Runs an OAuth 2.0 refresh grant: it posts grant_type=refresh_token and the token to
			// the discovered token endpoint, authenticating with PIMAPIClient and PIMAPIKey as
			// Basic credentials.
			var info = Impl.GetDiscoveryInformation();
			if (info == null)
			{
				LogManager.PrxLog.WriteInfo("RefreshToken: error! DiscoveryInfo == null with server={0}", configuration.serverURL);
				return null;
			}
			var tokenClient = new IdentityModel.Client.TokenClient(
				info._TokenEndpoint,
				configuration.PIMAPIClient,		// clientID
				configuration.PIMAPIKey,		// clientSecret
				new HttpClientHandler(),
				AuthenticationStyle.BasicAuthentication);

			IDictionary<string, string> dataParameters = new Dictionary<string, string>();
			dataParameters.Add("grant_type", "refresh_token");
			dataParameters.Add("refresh_token", token);

			var response = await tokenClient.RequestAsync(dataParameters);
			// Error responses are logged and then thrown: a transport-level failure rethrows its
			// captured exception, and any other failure throws with the server's error code, such
			// as invalid_grant.
			if (response.IsError)
			{
				LogManager.PrxLog.WriteError("RefreshToken: error! Type={0} Error={1}", response.ErrorType, response.Error);
				LogManager.PrxLog.WriteError("RefreshToken: error! Description={0}", response.ErrorDescription);
				LogManager.PrxLog.WriteError("RefreshToken: error! Endpoint={0} Client={1}", info._TokenEndpoint, this.configuration.PIMAPIClient);
				if (response.Json != null)
					LogManager.PrxLog.WriteError("RefreshToken: error! JSON = {0}", "" + response.Json);

				// you can throw response.Exception
				if (response.ErrorType == ResponseErrorType.Exception)
				{
					LogManager.PrxLog.WriteException(response.Exception);
					throw response.Exception;
				}
				throw new Exception(response.Error);
			}
			LogManager.PrxLog.WriteInfo("TokenResponse.AccessToken = {0}", DescribeToken(response.AccessToken));
			LogManager.PrxLog.WriteInfo("TokenResponse.RefreshToken = {0}", DescribeToken(response.RefreshToken));
			// Item1 carries the access token and Item2 the refresh token, the order that
			// RefreshToken(string, out string) unpacks.
			return new Tuple<string, string>(response.AccessToken, response.RefreshToken);
		}
		#endregion
	}	// class PIMInterface
}	// namespace Proxy.Identity.PIMInterfaceLib
