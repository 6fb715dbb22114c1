/*
 * Catalog of the store's products, built once in the static constructor and looked up by product
 * id. Each entry holds a coin amount, counts for five item kinds, and whether it removes ads.
 * Names and descriptions are kept as untranslated keys and translated on each read. Consumable and
 * durable products live in separate dictionaries, and TryGetStoreItem searches consumables first.
 * Invitation and SendCoins are in neither dictionary, so they are reachable only through their
 * static fields.
 */
namespace MatchSolitaire.ViewModel;

using System.Collections.Generic;

sealed class StoreProductInfo
{
    #region Fields

    /// <summary>
    /// Maps product ids of repeatable purchases to their entries. The static constructor is its
    /// only writer.
    /// </summary>
    private static readonly Dictionary<string, StoreProductInfo> _Consumables;
    /// <summary>
    /// Products bought once. It holds only RemoveAds.
    /// </summary>
    private static readonly Dictionary<string, StoreProductInfo> _Durables;

    public readonly static StoreProductInfo Bundle1;
    public readonly static StoreProductInfo Bundle2;
    public readonly static StoreProductInfo Bundle3;
    public readonly static StoreProductInfo Bundle4;
    public readonly static StoreProductInfo Bundle5;
    public readonly static StoreProductInfo Bundle6;
    public readonly static StoreProductInfo Coins150;
    public readonly static StoreProductInfo Coins500;
    public readonly static StoreProductInfo Coins1000;
    public readonly static StoreProductInfo Coins2000;
    public readonly static StoreProductInfo Coins4000;
    public readonly static StoreProductInfo Coins8000;
    public readonly static StoreProductInfo StarterBundle1;
    public readonly static StoreProductInfo Invitation;
    public readonly static StoreProductInfo SendCoins;

    public readonly static StoreProductInfo RemoveAds;

    public readonly string ProductId;

    private readonly string _productName;
    private readonly string _productDescription;

    public readonly int CoinCount;
    public readonly int SinkCount;
    public readonly int ShuffleCount;
    public readonly int WildCount;
    public readonly int CollectCount;
    public readonly int HintCount;
    public readonly bool DoRemoveAds;

    #endregion

    #region Constructors

    static StoreProductInfo()
    {
        // After the id come the name key, the description key, coins, then the sink, shuffle,
        // wild, collect and hint counts. WillLocalize only marks a name for translation and
        // returns it unchanged.
        Bundle1 = new StoreProductInfo("bundle_1", "RELAX BUNDLE".WillLocalize(), null, 200, 1, 1, 1, 1, 1);
        Bundle2 = new StoreProductInfo("bundle_2", "STRETCH BUNDLE".WillLocalize(), null, 500, 1, 1, 1, 1, 1);
        Bundle3 = new StoreProductInfo("bundle_3", "WARM-UP BUNDLE".WillLocalize(), null, 1000, 3, 3, 3, 3, 3);
        Bundle4 = new StoreProductInfo("bundle_4", "WORKOUT BUNDLE".WillLocalize(), null, 2000, 5, 5, 5, 5, 5);
        Bundle5 = new StoreProductInfo("bundle_5", "ENDURANCE BUNDLE".WillLocalize(), null, 5000, 12, 12, 12, 12, 12);
        Bundle6 = new StoreProductInfo("bundle_6", "OVERLOAD BUNDLE".WillLocalize(), null, 10000, 25, 25, 25, 25, 25);

        // Coin packs have no name or description, so ProductName and ProductDescription return
        // null for them.
        Coins150 = new StoreProductInfo("coins_150", null, null, 150, 0, 0, 0, 0, 0);
        Coins500 = new StoreProductInfo("coins_500", null, null, 500, 0, 0, 0, 0, 0);
        Coins1000 = new StoreProductInfo("coins_1000", null, null, 1000, 0, 0, 0, 0, 0);
        Coins2000 = new StoreProductInfo("coins_2000", null, null, 2000, 0, 0, 0, 0, 0);
        Coins4000 = new StoreProductInfo("coins_4000", null, null, 4000, 0, 0, 0, 0, 0);
        Coins8000 = new StoreProductInfo("coins_8000", null, null, 8000, 0, 0, 0, 0, 0);

        // Has the same contents and name as Bundle1, but a separate product id.
        StarterBundle1 = new StoreProductInfo("starter_1", "RELAX BUNDLE".WillLocalize(), null, 200, 1, 1, 1, 1, 1);

        Invitation = new StoreProductInfo("invitation", "INVITE A FRIEND".WillLocalize(), null, 100, 0, 0, 0, 0, 0);
        SendCoins = new StoreProductInfo("send_coins", "SEND A GIFT".WillLocalize(), null, 100, 0, 0, 0, 0, 0);

        RemoveAds = new StoreProductInfo("remove_ads", "PREMIUM UPGRADE".WillLocalize(), "NO ADVERTISING".WillLocalize(), 0, 0, 0, 0, 0, 0, true);

        // Collection initializers call Add, which throws on a duplicate key, so every id here must
        // be unique or the type fails to initialize.
        _Consumables = new Dictionary<string, StoreProductInfo>
        {
            { Bundle1.ProductId, Bundle1 },
            { Bundle2.ProductId, Bundle2 },
            { Bundle3.ProductId, Bundle3 },
            { Bundle4.ProductId, Bundle4 },
            { Bundle5.ProductId, Bundle5 },
            { Bundle6.ProductId, Bundle6 },
            { Coins150.ProductId, Coins150 },
            { Coins500.ProductId, Coins500 },
            { Coins1000.ProductId, Coins1000 },
            { Coins2000.ProductId, Coins2000 },
            { Coins4000.ProductId, Coins4000 },
            { Coins8000.ProductId, Coins8000 },
            { StarterBundle1.ProductId, StarterBundle1 },
        };

        _Durables = new Dictionary<string, StoreProductInfo>
        {
            { RemoveAds.ProductId, RemoveAds }
        };
    }

    #endregion

    #region Public Members

    /// <summary>
    /// Returns false with item null when the id is in neither dictionary. A null productId makes
    /// TryGetValue throw.
    /// </summary>
    public static bool TryGetStoreItem(string productId, out StoreProductInfo item)
    {
        if (!_Consumables.TryGetValue(productId, out item)
            && !_Durables.TryGetValue(productId, out item))
        {
            return false;
        }

        return true;
    }

    public static string[] GetConsumableProductIds()
    {
        // Copies the keys into a new array, so callers cannot change the catalog through it.
        return new List<string>(_Consumables.Keys).ToArray();
    }

    public static string[] GetDurableProductIds()
    {
        return new List<string>(_Durables.Keys).ToArray();
    }

    #endregion

    #region Private Members

    /// <summary>
    /// Private, so the static fields are the only instances. removeAds defaults to false for every
    /// product except RemoveAds.
    /// </summary>
    private StoreProductInfo(
        string productId,
        string productName, string description, int coinCount,
        int sinkCount, int shuffleCount, int wildCount, int collectCount, int hintCount,
        bool removeAds = false)
    {
        ProductId = productId;

        _productName = productName;
        _productDescription = description;
        CoinCount = coinCount;

        SinkCount = sinkCount;
        ShuffleCount = shuffleCount;
        WildCount = wildCount;
        CollectCount = collectCount;
        HintCount = hintCount;

        DoRemoveAds = removeAds;
    }

    public string ProductName
    {
        get
        {
            if (_productName == null)
                return null;

            // Translated on every read, so a change to Translation.Current shows up without
            // rebuilding the catalog.
            return Localization.Translation.Current.GetTranslationOrDefault(_productName);
        }
    }

    public string ProductDescription
    {
        get
        {
            if (_productDescription == null)
                return null;

            // Unlike the name, the description is also uppercased using the current culture's
            // rules.
            return LocalizableString.ToUpper(Localization.Translation.Current.GetTranslationOrDefault(_productDescription));
        }
    }
    #endregion
}
