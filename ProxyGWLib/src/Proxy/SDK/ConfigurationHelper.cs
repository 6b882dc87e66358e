using Proxy.Data;
using Proxy.Entity.Common;
using Proxy.PrxException;
using System;

namespace Proxy.SDK
{
   /// <summary>
   /// Configuration helper
   /// </summary>
  public class ConfigurationHelper
  {
    PrxConfigDataManager m_ConfigDataMgr;


    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationHelper"/> class.
    /// </summary>
    public ConfigurationHelper()
    {
      // One manager instance is created per helper and shared by every call on it.
      m_ConfigDataMgr = new PrxConfigDataManager();
    }

    /// <summary>
    /// Gets the import data key.
    /// </summary>
    /// <returns></returns>
	public string GetImportDataKey()
    {
      // Any failure reading the key is rethrown wrapped in ProxyDataException, so callers only
      // need to catch that one type.
      try
      {
        return m_ConfigDataMgr.GetConfigurationByKey("ImportGatewayData");
      }
      catch (Exception ex)
      {
        throw new ProxyDataException("Error reading coniguration value", ex);
      }
    }

    /// <summary>
    /// Gets the configuration by module.
    /// </summary>
    /// <param name="module">The module.</param>
    /// <returns></returns>
    public ProxyConfigCollection GetConfigurationByModule(string module)
    {
      try
      {
        // Only the module filter is passed; the other two filters are null.
        return m_ConfigDataMgr.GetConfiguration(null, module, null);
      }
      catch (Exception ex)
      {
        throw new ProxyDataException("Error reading coniguration collection by module", ex);
      }
    }

	/// <summary>
	/// Updates the value of a certain config 
	/// </summary>
	/// <param name="module"></param>
	/// <param name="key"></param>
	/// <param name="value"></param>
	internal void UpdateConfigValue(string module, string key, string value)
	{
		// Failures are wrapped and rethrown rather than logged, so the caller decides how an
		// update failure is handled.
		try
		{
            m_ConfigDataMgr.UpdateConfiguration(module, key, value);
		}
		catch (Exception ex)
		{
			throw new ProxyDataException("Error updating configuration value", ex);
		}
	}
  }
}
