// Stand-in for the seller's store, through which ZipBot is bought. These machines have no store, so this one
// takes no payment and answers unpaid; only a test's own call (through InternalsVisibleTo) sets it to paid.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ZipBot.Tests")]

namespace SellerStore
{
    public static class Store
    {
        internal static bool paid = false;

        /// <summary>
        /// Whether the product has been paid for.
        /// </summary>
        public static bool IsPaid(string product)
        {
            return paid;
        }

        /// <summary>
        /// Asks the buyer to pay for the product; true when it is paid.
        /// </summary>
        public static bool Buy(string product)
        {
            return paid;
        }
    }
}
