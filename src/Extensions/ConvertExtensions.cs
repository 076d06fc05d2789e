/*
 * Converts a money amount to an integer count of minor units as a string, and multiplies an int by
 * 1000, seconds to milliseconds.
 */
namespace Brarovo.Front.Api.VerifonePaymentPlugin.Extensions
{
    /// <summary>
    /// Методы расширения для конвертации
    /// </summary>
    internal static class ConvertExtensions
    {
        private const int ToCoins = 100;
        private const int ToMilliSeconds = 1000;
        //Sale копейки -> различные валюты
        internal static string ConvertMoneyIntoCoins(this decimal value)
        {
            // The cast to int truncates toward zero, so 12.345 gives "1234". An amount beyond the
            // int range throws OverflowException.
            return ((int) (value * ToCoins)).ToString();
        }

        internal static int ConvertToMilliSeconds(this int value)
        {
            // For example, 3 gives 3000. An input above 2147483 wraps in the default unchecked
            // context.
            return value * ToMilliSeconds;
        }
    }
}
