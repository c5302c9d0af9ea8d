/*
 * Describes a quantity of something in the game as a resource type, an id within that type and an
 * amount. The factory methods fix the currency ids: coins 0, cash 1, badges 2, prestige 3 and
 * energy 4. The constructor rejects currency ids that CurrencyId.ValidCurrencyId does not accept.
 * Display names are resolved per type through MaterialsConfig, CurrencyId or BoosterTokenId.
 * BoosterTokenId maps booster token ids to names and back, and to token kinds.
 */
using System.Collections.Generic;
using PearlsPeril.BoosterTokens;
using PearlsPeril.Config;

namespace PearlsPeril.GameState
{
    public class Resource
    {
        private const string MATERIAL_LOCA_KEY = "material.{0}";
        private const string BOOSTER_TOKEN_LOCA_KEY = "boosttoken.rewardname.booster";

        /// <summary>
        /// Leaves Type, Id and Amount at their defaults; None() uses this constructor.
        /// </summary>
        public Resource()
        {
        }
    
        public Resource(ResourceType type, int id, int amount)
        {
            // Only currency ids are validated. Material, item and token ids are accepted as given.
            if(type == ResourceType.Currency && !CurrencyId.ValidCurrencyId(id)) 
            {
                throw new System.ArgumentException("For ResourceType Currency '" + id + "' is not a valid id");    
            }
            this.Type = type;
            this.Id = id;
            this.Amount = amount;
        }

        /// <summary>
        /// This property is static and shared by every instance. It must be set before Name is read
        /// for a material.
        /// </summary>
        public static MaterialsConfig MaterialsConfig { get; set; }

        public ResourceType Type { get; private set; }
        public int Id { get; private set; }
        public int Amount { get; private set; }

        public static Resource Energy(int amount)
        {
            return new Resource(ResourceType.Currency, 4, amount);
        }

        public static Resource Cash(int amount)
        {
            return new Resource(ResourceType.Currency, 1, amount);
        }

        public static Resource Coins(int amount)
        {
            return new Resource(ResourceType.Currency, 0, amount);
        }

        public static Resource Badges(int amount)
        {
            return new Resource(ResourceType.Currency, 2, amount);
        }

        public static Resource Prestige(int amount)
        {
            return new Resource(ResourceType.Currency, 3, amount);
        }

        public static Resource BoosterToken(int boosterTokenId, int amount = 1)
        {
            return new Resource(ResourceType.BoosterToken, boosterTokenId, amount);
        }

        public static Resource Material(int id, int amount)
        {
            return new Resource(ResourceType.Material, id, amount);
        }

        public static Resource CollectionItem(int id, int amount = 1)
        {
            return new Resource(ResourceType.CollectionItem, id, amount);
        }

        public static Resource IsoItem(int id, int amount = 1)
        {
            return new Resource(ResourceType.IsoItem, id, amount);
        }

        public static Resource None()
        {
            return new Resource();
        }

        public override string ToString()
        {
            // Name is argument 3 but is printed before Amount. Reading Name makes ToString throw
            // for any type Name does not handle.
            return string.Format("[Resource: Type={0}, Id={1}, Name={3}, Amount={2}]", Type, Id, Amount, Name);
        }

        public string Name
        {
            get
            {
                // Iso items use the id digits as their name. Types outside these cases fall
                // through to the ArgumentOutOfRangeException.
                switch(Type)
                {
                    case ResourceType.Material:
                    return MaterialsConfig.GetConfig(Id).name;

                    case ResourceType.CollectionItem:
                    return "";

                    case ResourceType.IsoItem:
                    return Id.ToString();

                    case ResourceType.Currency:
                    return CurrencyId.IdToName(Id);

                    case ResourceType.BoosterToken:
                    return BoosterTokenId.IdToName(Id);
                }

                throw new System.ArgumentOutOfRangeException();
            }
        }

        public string LocalizedNameKey
        {
            get
            {
                string nameKey = "";
                // Example: material 7 yields 'material.7', and every booster token shares one key.
                // Other types reuse Name, so they throw wherever Name throws.
                switch(Type)
                {
                    case ResourceType.Material:
                        nameKey = System.String.Format(MATERIAL_LOCA_KEY, Id);
                        break;
                    case ResourceType.BoosterToken:
                        nameKey = BOOSTER_TOKEN_LOCA_KEY;
                        break;
                    default:
                        nameKey = Name;
                        break;
                }
                return nameKey;
            }
        }

        public bool IsOfId(params int[] ids)
        {
            // Type is not compared, so a coin resource (id 0) and a material with id 0 both match
            // 0.
            for(int i = 0; i < ids.Length; i++)
            {
                if(ids[i] == Id)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Two dictionaries map ids and names in both directions. An entry added to one must also be
    /// added to the other to keep the lookups symmetric.
    /// </summary>
    public static class BoosterTokenId
    {
        public const int UNLIMITED_ENERGY_60 = 1;
        public const int UNLIMITED_ENERGY_5 = 2;
        public const int UNLIMITED_ENERGY_10 = 3;
        public const int UNLIMITED_ENERGY_15 = 4;

        public const int COINS_10 = 5;
        public const int COINS_20 = 6;
        public const int COINS_30 = 7;

        public const int TREASURE_10 = 8;
        public const int TREASURE_20 = 9;
        public const int TREASURE_30 = 10;

        public const int MASTERY_10 = 11;
        public const int MASTERY_20 = 12;
        public const int MASTERY_30 = 13;

        /// <summary>
        /// This id has a name but no token kind, so IdToType returns null for it and
        /// IsUnlimitedEnergy reports false.
        /// </summary>
        public const int UNLIMITED_ENERGY_LEGACY = 99;

        private const string NAME_COINS_10 = "token_coins_10";
        private const string NAME_COINS_20 = "token_coins_20";
        private const string NAME_COINS_30 = "token_coins_30";

        private const string NAME_TREASURE_10 = "token_treasure_10";
        private const string NAME_TREASURE_20 = "token_treasure_20";
        private const string NAME_TREASURE_30 = "token_treasure_30";

        private const string NAME_MASTERY_10 = "token_mastery_10";
        private const string NAME_MASTERY_20 = "token_mastery_20";
        private const string NAME_MASTERY_30 = "token_mastery_30";

        private const string NAME_UNLIMITED_ENERGY_5 = "unlimited_energy_5";
        private const string NAME_UNLIMITED_ENERGY_10 = "unlimited_energy_10";
        private const string NAME_UNLIMITED_ENERGY_15 = "unlimited_energy_15";
        private const string NAME_UNLIMITED_ENERGY_60 = "unlimited_energy_60";
        private const string NAME_UNLIMITED_ENERGY_LEGACY = "unlimited_energy";

        private static readonly Dictionary<int, string> MapIdToName = new Dictionary<int, string>()
        {
            { COINS_10, NAME_COINS_10 },
            { COINS_20, NAME_COINS_20 },
            { COINS_30, NAME_COINS_30 },

            { TREASURE_10, NAME_TREASURE_10 },
            { TREASURE_20, NAME_TREASURE_20 },
            { TREASURE_30, NAME_TREASURE_30 },

            { MASTERY_10, NAME_MASTERY_10 },
            { MASTERY_20, NAME_MASTERY_20 },
            { MASTERY_30, NAME_MASTERY_30 },

            { UNLIMITED_ENERGY_5, NAME_UNLIMITED_ENERGY_5 },
            { UNLIMITED_ENERGY_10, NAME_UNLIMITED_ENERGY_10 },
            { UNLIMITED_ENERGY_15, NAME_UNLIMITED_ENERGY_15 },
            { UNLIMITED_ENERGY_60, NAME_UNLIMITED_ENERGY_60 },
            { UNLIMITED_ENERGY_LEGACY, NAME_UNLIMITED_ENERGY_LEGACY }
        };

        private static readonly Dictionary<string, int> MapNameToId = new Dictionary<string, int>()
        {
            {NAME_COINS_10, COINS_10},
            {NAME_COINS_20, COINS_20},
            {NAME_COINS_30, COINS_30},

            {NAME_TREASURE_10, TREASURE_10},
            {NAME_TREASURE_20, TREASURE_20},
            {NAME_TREASURE_30, TREASURE_30},

            {NAME_MASTERY_10, MASTERY_10},
            {NAME_MASTERY_20, MASTERY_20},
            {NAME_MASTERY_30, MASTERY_30},

            {NAME_UNLIMITED_ENERGY_5, UNLIMITED_ENERGY_5},
            {NAME_UNLIMITED_ENERGY_10, UNLIMITED_ENERGY_10},
            {NAME_UNLIMITED_ENERGY_15, UNLIMITED_ENERGY_15},
            {NAME_UNLIMITED_ENERGY_60, UNLIMITED_ENERGY_60},
            {NAME_UNLIMITED_ENERGY_LEGACY, UNLIMITED_ENERGY_LEGACY}
        };

        public static string IdToName(int id)
        {
            // The dictionary indexer throws KeyNotFoundException for unknown ids; Contains tells
            // beforehand whether an id is known.
            return MapIdToName[id];
        }

        public static BoosterTokenType IdToType(int id)
        {
            switch(id)
            {
                case COINS_10:
                case COINS_20:
                case COINS_30:
                return BoosterTokenType.COINS;

                case TREASURE_10:
                case TREASURE_20:
                case TREASURE_30:
                return BoosterTokenType.TREASURE;

                case MASTERY_10:
                case MASTERY_20:
                case MASTERY_30:
                return BoosterTokenType.MASTERY;

                case UNLIMITED_ENERGY_5:
                case UNLIMITED_ENERGY_10:
                case UNLIMITED_ENERGY_15:
                case UNLIMITED_ENERGY_60:
                return BoosterTokenType.UNLIMITED_ENERGY;
            }

            // Any id not listed above, including the legacy id 99, yields null.
            return null;
        }

        public static int NameToId(string name)
        {
            // The dictionary indexer throws KeyNotFoundException for unknown names.
            return MapNameToId[name];
        }

        public static bool IsUnlimitedEnergy(Resource resource)
        {
            // The check compares references, and non-token resources return false before any
            // lookup.
            return resource.Type == ResourceType.BoosterToken
                   && (object)IdToType(resource.Id) == (object)BoosterTokenType.UNLIMITED_ENERGY;
        }

        public static bool Contains(int id)
        {
            return MapIdToName.ContainsKey(id);
        }

        public static string TypeToSpriteName(BoosterTokenType type)
        {
            // The sprite name is 'token_' followed by the string form of type.
            return "token_" + type;
        }
    }


}
