/*
 * Small helpers for value checks and parsing: HasVal treats whitespace-only strings as having no
 * value. ToInt returns 0 for null, non-numeric or out-of-range text; for example, 3000000000 gives
 * 0.
 */
namespace VelraTro
{
    public static class Extensions
    {
        /// <summary>
        /// 有值：不为 null，字符串不为空白
        /// </summary>
        public static bool HasVal(this object value) => value is string text ? !string.IsNullOrWhiteSpace(text) : value is not null;

        /// <summary>
        /// 转为整数，不是数字时为 0
        /// </summary>
        public static int ToInt(this string value) => int.TryParse(value, out var result) ? result : 0;

        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);
    }
}
