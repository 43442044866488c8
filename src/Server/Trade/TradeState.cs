/*
 * Wire types for player trade listings, plus the rules both ends use to check them. A listing
 * carries an owner, revision, mode byte, title and item entries, each with item id, amount and
 * unit price; request entries carry an entry index and an amount. PlayerTradeRules normalizes
 * titles and sends them as Base64 of their UTF-8 bytes. It validates entries against item
 * definitions and computes per-entry and reserved-currency totals with overflow checks. It also
 * checks that a bag holds every listed item.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Game.Bag;
using Menu;
using PurrNet;
using PurrNet.Packing;

namespace Server.Trade
{
    [Serializable]
    [SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility", Justification = "Protocol value types must remain open for generated PurrNet packer inspection.")]
    public struct PlayerTradeEntry : IPurrEquatable<PlayerTradeEntry>
    {
        public int ItemId;
        public int Amount;
        public long UnitPrice;

        public bool PurrEquals(PlayerTradeEntry other)
        {
            return other.ItemId == ItemId
                && other.Amount == Amount
                && other.UnitPrice == UnitPrice;
        }
    }

    [Serializable]
    [SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility", Justification = "Protocol value types must remain open for generated PurrNet packer inspection.")]
    public struct PlayerTradeRequestEntry : IPurrEquatable<PlayerTradeRequestEntry>
    {
        public ushort EntryIndex;
        public int Amount;

        public bool PurrEquals(PlayerTradeRequestEntry other)
        {
            return other.EntryIndex == EntryIndex
                && other.Amount == Amount;
        }
    }

    [Serializable]
    [SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility", Justification = "Protocol value types must remain open for generated PurrNet packer inspection.")]
    public struct PlayerTradeListing : IPurrEquatable<PlayerTradeListing>, IDuplicate<PlayerTradeListing>
    {
        public PlayerID Owner;
        public uint Revision;
        public byte Mode;
        public string Title;
        public PlayerTradeEntry[] Entries;

        public bool PurrEquals(PlayerTradeListing other)
        {
            return other.Owner == Owner
                && other.Revision == Revision
                && other.Mode == Mode
                && other.Title == Title
                && PurrEquality<PlayerTradeEntry[]>.Equals(other.Entries, Entries);
        }

        /// <summary>
        /// Only Title is duplicated through PurrCopy; the copy shares the Entries array reference
        /// with the original.
        /// </summary>
        public PlayerTradeListing Duplicate()
        {
            PlayerTradeListing copy = this;
            copy.Title = PurrCopy<string>.Duplicate(ref Title);
            return copy;
        }
    }

    public static class PlayerTradeRules
    {
        public const int MAX_ENTRIES = 4;
        public const int MAX_TITLE_LENGTH = 32;
        public const int MAX_ENTRY_AMOUNT = 1000000000;
        public const long MAX_UNIT_PRICE = 1000000000000L;
        public const string DEFAULT_TITLE_MARKER = "__DEFAULT_STORE_TITLE__";
        public const int MAX_TITLE_UTF8_BYTES = 128;
        public const int MAX_TITLE_WIRE_LENGTH = 172; // ceil(128 / 3) * 4

        /// <summary>
        /// This encoder throws on invalid bytes instead of substituting replacement characters,
        /// which lets TryDecodeTitleFromWire reject malformed UTF-8.
        /// </summary>
        private static readonly UTF8Encoding STRICT_UTF8 =
            new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

        /// <summary>
        /// Encodes the normalized title as Base64 UTF-8.
        /// </summary>
        public static string EncodeTitleForWire(string title)
        {
            // Normalizing first caps the title at 32 UTF-16 chars, at most 96 UTF-8 bytes, which
            // is well under the 128-byte limit the decoder enforces.
            string normalized = NormalizeTitle(title);
            return Convert.ToBase64String(STRICT_UTF8.GetBytes(normalized));
        }

        public static bool TryDecodeTitleFromWire(string wireTitle, out string title)
        {
            title = string.Empty;
            // Length is checked before any parsing, so oversized or null input fails without
            // decoding.
            if (wireTitle == null || wireTitle.Length > MAX_TITLE_WIRE_LENGTH)
                return false;

            try
            {
                byte[] payload = Convert.FromBase64String(wireTitle);
                if (payload.Length > MAX_TITLE_UTF8_BYTES)
                    return false;

                // Decoded text is normalized again, so a wire title not produced by
                // EncodeTitleForWire still ends up trimmed, free of control chars and at most 32
                // chars.
                title = NormalizeTitle(STRICT_UTF8.GetString(payload));
                return true;
            }
            catch (FormatException)
            {
                // Malformed Base64 lands here; invalid UTF-8 raised by the strict decoder lands in
                // the next handler.
                return false;
            }
            catch (DecoderFallbackException)
            {
                return false;
            }
        }

        public static bool TryNormalizeEntries(
            PlayerTradeEntry[] source,
            PlayerTradeMode mode,
            Func<int, Item> itemResolver,
            out PlayerTradeEntry[] normalized,
            out PlayerTradeRejectReason rejection)
        {
            normalized = null;
            // Every early false reports InvalidRequest except the untradable-item case below.
            rejection = PlayerTradeRejectReason.InvalidRequest;
            if (mode != PlayerTradeMode.Sell && mode != PlayerTradeMode.Buy)
                return false;
            if (source == null || source.Length == 0 || source.Length > MAX_ENTRIES || itemResolver == null)
                return false;

            HashSet<int> seenItems = new HashSet<int>();
            normalized = new PlayerTradeEntry[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                PlayerTradeEntry entry = source[i];
                // The currency item can't be listed. Amounts must lie in 1..1,000,000,000 and unit
                // prices in 1..1,000,000,000,000.
                if (entry.ItemId <= 0 || entry.ItemId == BagInventoryHelper.CurrencyItemId ||
                    entry.Amount <= 0 || entry.Amount > MAX_ENTRY_AMOUNT ||
                    entry.UnitPrice <= 0 || entry.UnitPrice > MAX_UNIT_PRICE)
                {
                    return false;
                }

                Item definition = itemResolver(entry.ItemId);
                if (definition == null || definition.tradeRestriction != ItemTradeRestriction.Tradable)
                {
                    rejection = PlayerTradeRejectReason.ItemNotTradable;
                    return false;
                }

                if (definition.equipment_Type == Game.Slot.Enum.EquipmentType.Null || mode != PlayerTradeMode.Sell)
                {
                    // Stackable entries and buy requests may list each item only once;
                    // equipment sales must have an amount of one.
                    if (!seenItems.Add(entry.ItemId))
                        return false;
                }
                else if (entry.Amount != 1)
                {
                    return false;
                }

                long ignoredTotal;
                // The total is discarded; this only rejects entries whose product would overflow.
                // At both maxima it does: 10^12 * 10^9 = 10^21, which exceeds long.MaxValue (about
                // 9.22e18).
                if (!TryCalculateTotal(entry.UnitPrice, entry.Amount, out ignoredTotal))
                    return false;

                normalized[i] = entry;
            }

            rejection = PlayerTradeRejectReason.None;
            return true;
        }

        public static bool TryCalculateTotal(long unitPrice, int amount, out long total)
        {
            total = 0;
            // Dividing instead of multiplying tests for overflow without overflowing. For amount
            // 10, the unit price may be at most long.MaxValue / 10, about 9.22e17.
            if (unitPrice <= 0 || amount <= 0 || unitPrice > long.MaxValue / amount)
                return false;

            total = unitPrice * amount;
            return true;
        }

        public static bool TryCalculateReservedCurrency(IReadOnlyList<PlayerTradeEntry> entries, out long total)
        {
            total = 0;
            if (entries == null)
                return false;

            for (int i = 0; i < entries.Count; i++)
            {
                long price;
                if (!TryCalculateTotal(entries[i].UnitPrice, entries[i].Amount, out price))
                {
                    total = 0;
                    return false;
                }

                // The sum is compared with long.MaxValue minus price before adding, so it can't
                // wrap. Any failure resets total to 0 before returning false.
                if (total > long.MaxValue - price)
                {
                    total = 0;
                    return false;
                }

                total += price;
            }

            return true;
        }

        /// <summary>
        /// Each entry only needs one unequipped bag slot with the same item id and a positive
        /// amount; entry amounts aren't compared with bag amounts. An empty entry list returns
        /// true.
        /// </summary>
        public static bool AreReferenceItemsPresent(IReadOnlyList<PlayerTradeEntry> entries, IReadOnlyList<Bag> bagItems)
        {
            if (entries == null || bagItems == null)
                return false;

            for (int i = 0; i < entries.Count; i++)
            {
                bool found = false;
                for (int b = 0; b < bagItems.Count; b++)
                {
                    Bag bagItem = bagItems[b];
                    if (bagItem == null || bagItem.isEquip)
                        continue;
                    if (bagItem.item_id != entries[i].ItemId || bagItem.item_amount <= 0)
                        continue;

                    found = true;
                    break;
                }

                if (!found)
                    return false;
            }

            return true;
        }

        public static string NormalizeTitle(string title)
        {
            if (string.IsNullOrWhiteSpace(title))
                return string.Empty;

            string value = title.Trim();
            StringBuilder builder = new StringBuilder(Math.Min(value.Length, MAX_TITLE_LENGTH));
            // Control chars are dropped without using a slot. A high surrogate that would fill the
            // last slot ends the title, so a surrogate pair is never split. For example, 31
            // letters followed by an emoji yield just the 31 letters.
            for (int i = 0; i < value.Length && builder.Length < MAX_TITLE_LENGTH; i++)
            {
                char ch = value[i];
                if (char.IsHighSurrogate(ch) && builder.Length == MAX_TITLE_LENGTH - 1)
                    break;
                if (!char.IsControl(ch))
                    builder.Append(ch);
            }

            return builder.ToString();
        }
    }
}
