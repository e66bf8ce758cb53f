/*
 * Holds the process-wide HTTP client and the chosen cloud base domain in static fields. Client
 * starts at the default base; setBelbedexHttpClientBase copies the regional domain list and
 * retargets the client; setCloudRegion and autodetectCloudRegion then choose among those domains.
 * Those two dereference cloudRegionalDomains, so setBelbedexHttpClientBase (or RestartClient) must
 * first run with a non-empty array. The origin string is only stored and returned here.
 */
using System;
using USharpShared;

namespace FendaTia.BelbedexHttp
{
  /// <summary>
  /// Holds one shared client for the whole process; every call in BelbedexCloudUser goes through
  /// Client.
  /// </summary>
  public class BelbedexHttpClient
  {
    public const String BELBEDEX_CLOUD_ORIGIN_CALLME_MANAGER = "CALLME_MANAGER";
    public const String BELBEDEX_CLOUD_ORIGIN_NORVIDOR_INSTALLER_TOOLS = "BRINOREX";
    public const String BELBEDEX_CLOUD_ORIGIN_TWO_VOICE_INSTALLER_TOOLS = "2VOICEINSTALLERTOOLS";


    public const int BELBEDEX_CLOUD_REGION_EU = 0;
    public const int BELBEDEX_CLOUD_REGION_CHINA = 1;
    // The names FormLogin uses for the same regions.
    public const int WORLD_EUROPE_CLOUD = BELBEDEX_CLOUD_REGION_EU;
    public const int WORLD_CHINESE_CLOUD = BELBEDEX_CLOUD_REGION_CHINA;
    private static String[]? cloudRegionalDomains = null;

    private static String mBelbedexCloudBase = "www.cloud-service.example";
    private static String mBelbedexCloudOrigin = BELBEDEX_CLOUD_ORIGIN_CALLME_MANAGER;
    private static String mAPIKey = "";

    /// <summary>
    /// Static initializers run in textual order, so this must stay below mBelbedexCloudBase, or
    /// InitClient would build its address from a null base.
    /// </summary>
    public static HttpClientEx Client { get; private set; } = InitClient();



    private static HttpClientEx InitClient()
    {
      HttpClientEx client = new HttpClientEx(null)
      {
        BaseAddress = new Uri("https://" + mBelbedexCloudBase + "/tool/")
      };

      return client;
    }






    /// <summary>
    /// The client is rebuilt first and then retargeted; with an empty baseDomains it stays on the
    /// previous base and gets no API key.
    /// </summary>
    public static void RestartClient(String[] baseDomains, int userRegionChoice = BELBEDEX_CLOUD_REGION_EU, String apiKey = "")
    {
      if (Client != null)
      {
        Client.Dispose();
      }

      Client = InitClient();

      setBelbedexHttpClientBase(baseDomains, userRegionChoice, apiKey);
    }


    public static String getBelbedexCloudServer()
    {
      return mBelbedexCloudBase;
    }




    public static void setBelbedexHttpClientBase(String[] baseDomains, int userRegionChoice = BELBEDEX_CLOUD_REGION_EU, String apiKey = "")
    {
      // An empty array changes nothing, not even the API key.
      if (baseDomains.Length > 0)
      {
        cloudRegionalDomains = new String[baseDomains.Length];
        for (int i = 0; i < baseDomains.Length; i++)
        {
          cloudRegionalDomains[i] = baseDomains[i];
        }


        // An out-of-range choice falls back to index 0: with two domains and choice 5, domains[0]
        // is used.
        if (userRegionChoice < cloudRegionalDomains.Length)
        {
          mBelbedexCloudBase = cloudRegionalDomains[userRegionChoice];
        }
        else
        {
          mBelbedexCloudBase = cloudRegionalDomains[BELBEDEX_CLOUD_REGION_EU];
        }

        Client!.BaseAddress = new Uri("https://" + mBelbedexCloudBase + "/tool/");
        Client.setAPIKey(apiKey);
        // The key is kept so setCloudRegion can apply it to the replacement client.
        mAPIKey = apiKey;
      }

    }


    public static void setBelbedexHttpClientOrigin(String origin)
    {
      mBelbedexCloudOrigin = origin;
    }


    public static String getBelbedexHttpClientOrigin()
    {
      return mBelbedexCloudOrigin;
    }


    /// <summary>
    /// The new client keeps the current base, but no API key is set on it.
    /// </summary>
    public static void Clear()
    {
      Client!.Dispose();
      Client = new HttpClientEx(null);
      Client!.BaseAddress = new Uri("https://" + mBelbedexCloudBase + "/tool/");
    }



    public static bool setCloudRegion(int cloudRegion)
    {
      bool result = false;

      // Returns false and leaves the client untouched when the index is past the list.
      if (cloudRegion < cloudRegionalDomains!.Length)
      {
        result = true;

        mBelbedexCloudBase = cloudRegionalDomains[cloudRegion];
        Client!.Dispose();
        Client = new HttpClientEx(null);
        Client!.BaseAddress = new Uri("https://" + cloudRegionalDomains[cloudRegion] + "/tool/");
        Client.setAPIKey(mAPIKey);
      }

      return result;
    }


    /// <summary>
    /// Pings every domain and keeps the one with the smallest round trip; for times 80 and 30,
    /// region 1 wins. Ties keep the earlier index because the comparison is strict, and if no host
    /// answers, region 0 is returned.
    /// </summary>
    public static int autodetectCloudRegion()
    {
      int selectedRegion = 0;
      long roundrip = long.MaxValue;
      long minrtt = long.MaxValue;
      for (int i = 0; i < cloudRegionalDomains!.Length; i++)
      {
        if (SharedUtils.PingHost(cloudRegionalDomains[i], ref roundrip))
        {
          if (roundrip < minrtt)
          {
            selectedRegion = i;
            minrtt = roundrip;
          }
        }
      }


      return selectedRegion;
    }



  }
}
