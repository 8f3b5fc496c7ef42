/*
 * Static extension helpers that turn enum values into their Description text, compose boolean
 * predicates as expression trees, and convert loosely typed objects into numbers, dates and flags.
 * They also translate between Chinese numerals and numbers, copy DataTable rows or dictionaries
 * into objects by reflection, and clone or serialize objects through Json.NET. The ObjTo helpers
 * all work on the value's ToString text, with null read as an empty string, so a failed parse
 * gives the caller's fallback instead of throwing. The mapping methods choose target properties
 * with IsMatch and convert values with the same type switch that SetValue uses, which relies on
 * the ObjTo helpers. Enum descriptions are memoized in one process-wide synchronized Hashtable
 * that every caller shares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace UtilTools
{
    /// <summary>
    /// 扩展方法集合
    /// </summary>
    public static class Expand
    {
        #region 枚举
        /// <summary>
        /// 描述缓存
        /// </summary>
        private static Hashtable DescriptionCache = Hashtable.Synchronized(new Hashtable());
        private static Hashtable Cache
        {
            get
            {
                DescriptionCache.Clear();
                return DescriptionCache;
            }
        }

        /// <summary>
        /// 将int型转换枚举类型的描述文本
        /// </summary>
        /// <typeparam name="TEnum">枚举类型</typeparam>
        /// <param name="key">枚举值</param>
        /// <returns></returns>
        public static string GetString<TEnum>(this int key)
        {
            // Enum.Parse accepts the decimal text of any integer, even one no member has, so an
            // unnamed key parses and then fails inside GetDescription; a TEnum that is not an enum
            // makes Enum.Parse throw ArgumentException.
            return ((Enum)Enum.Parse(typeof(TEnum), key.ToString())).GetDescription();
        }

        /// <summary>  
        /// 获取枚举变量值的 Description 属性
        /// </summary>  
        /// <typeparam name="TEnum"></typeparam>  
        /// <param name="key">枚举变量值</param>  
        /// <returns></returns>  
        public static string GetDescription<TEnum>(this int key)
        {
            // Does the same work as GetString: it parses the integer as TEnum, then reads the
            // member's description.
            return ((Enum)Enum.Parse(typeof(TEnum), key.ToString())).GetDescription();
        }

        /// <summary>  
        /// 获取枚举变量值的 Description 属性
        /// </summary>  
        /// <param name="value">枚举变量值</param>  
        /// <returns></returns>  
        public static string GetDescription(this Enum value)
        {
            Type enumType = value.GetType();

            // Cached by enum type full name and member name. Only values equal to a named member
            // work: for any other value Enum.GetName gives null, and GetField throws
            // ArgumentNullException.
            string key = string.Format("{0}.{1}", enumType.FullName, Enum.GetName(enumType, value));
            // A miss gives null, and it can be told apart from a hit because every stored result
            // is non-null: it is either the description or the value's name.
            string result = DescriptionCache[key] as string;
            if (null != result)
            {
                return result;
            }

            FieldInfo fieldinfo = enumType.GetField(Enum.GetName(enumType, value));
            if (fieldinfo != null)
            {
                DescriptionAttribute attr = Attribute.GetCustomAttribute(fieldinfo, typeof(DescriptionAttribute), false) as DescriptionAttribute;
                if (null != attr)
                {
                    result = attr.Description;
                }
                else
                {
                    result = value.ToString();
                }
            }

            // An empty Description text also falls back to the member name, so callers never get
            // an empty string for a named member.
            if (string.IsNullOrEmpty(result))
            {
                result = value.ToString();
            }
            DescriptionCache[key] = result;

            return result;
        }


        /// <summary>
        /// 将枚举类型转为字典(String, String)
        /// </summary>
        /// <typeparam name="TEnum"></typeparam>
        /// <returns></returns>
        public static Dictionary<string, string> ToStringDictionary<TEnum>()
        {
            return ToStringDictionary(typeof(TEnum));
        }
        private static Dictionary<string, string> ToStringDictionary(Type enumType)
        {
            // Keys are the member values as decimal text, so a member with value 2 gives key "2".
            // Enum.GetValues lists members that share a value more than once, which makes
            // ToDictionary throw ArgumentException, and a value outside the int range makes
            // Convert.ToInt32 throw OverflowException.
            return Enum.GetValues(enumType).Cast<Enum>().ToDictionary(e => Convert.ToInt32(e) + "", e => e.GetDescription());
        }
        private static Dictionary<string, string> ToStringDictionary2(Type enumType)
        {
            var dic = new Dictionary<string, string>();
            Array values = Enum.GetValues(enumType);
            if (values != null && values.Length > 0)
            {
                foreach (Enum val in values)
                {
                    var des = val.GetDescription();
                    dic.Add(Convert.ToInt32(val).ToString(), des);
                }
            }
            return dic;
        }

        /// <summary>
        /// 将枚举转换为字典(Int, String)
        /// </summary>
        /// <typeparam name="TEnum"></typeparam>
        /// <param name="GetString">方法</param>
        /// <returns></returns>
        public static Dictionary<int, string> ToIntDictionary<TEnum>(Func<Enum, string> GetString)
        {
            // A null selector falls back to the member's description, so
            // ToIntDictionary<TEnum>(null) gives value-to-description pairs.
            GetString = GetString == null ? e => e.GetDescription() : GetString;
            return Enum.GetValues(typeof(TEnum)).Cast<Enum>().ToDictionary(e => Convert.ToInt32(e), e => GetString(e));
        }

        #endregion 枚举



        #region Lambda

        /// <summary>  
        /// 组装Lambda表达式  
        /// </summary>  
        /// <typeparam name="T"></typeparam>  
        /// <param name="dic"></param>  
        /// <returns></returns>  
        public static Expression<Func<T, bool>> ToLambda<T>(this Dictionary<string, object> dic)
        {
            // Seeds the chain with an always-true predicate so each property's test can be
            // appended with AndAlso; if T has no properties, the result matches every element.
            Expression<Func<T, bool>> exp = p => true;

            var pros = typeof(T).GetProperties();
            foreach (var item in pros)
            {
                // Each property of T needs a key equal to its name, ignoring case, or First throws
                // InvalidOperationException. For dic {"id": 5, "name": "a"} and a type with int Id
                // and string Name, the result is p => true && (5 > 0 && p.Id == 5) && ("a"
                // non-empty && p.Name == "a").
                KeyValuePair<string, object> kv = dic.First(d => d.Key.ToLower() == item.Name.ToLower());
                Expression<Func<T, bool>> cur;
                // Only int and string properties add a test; the break leaves the loop at the
                // first property of any other type, so properties after it add nothing.
                Type t = item.PropertyType;
                if (t == typeof(int))
                {
                    // An int must be above 0 and a string must be non-empty, and the element's
                    // property must equal it.
                    cur = exp.AndAlso(p => ObjToInt32(kv.Value, 0) > 0 && (int)item.GetValue(p) == ObjToInt32(kv.Value, 0));
                }
                else if (t == typeof(string))
                {
                    cur = exp.AndAlso(p => !string.IsNullOrEmpty(kv.Value.ObjToString()) && (string)item.GetValue(p) == kv.Value.ObjToString());
                }
                else break;

                exp = cur;
            }
            return exp;
        }

        /// <summary>  
        /// And 方法  
        /// </summary>  
        public static Expression<Func<T, bool>> AndAlso<T>(this Expression<Func<T, bool>> exp1, Expression<Func<T, bool>> exp2)
        {
            return Combine(exp1, exp2, Expression.AndAlso);
        }

        /// <summary>  
        /// OR 方法  
        /// </summary>  
        public static Expression<Func<T, bool>> OrElse<T>(this Expression<Func<T, bool>> exp1, Expression<Func<T, bool>> exp2)
        {
            return Combine(exp1, exp2, Expression.OrElse);
        }

        private static Expression<Func<T, bool>> Combine<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right, Func<Expression, Expression, BinaryExpression> merge)
        {
            // Both bodies are rebound to this one new parameter. Otherwise each body would refer
            // to its own lambda's parameter, which is not in scope in the merged lambda, and
            // compiling the result would fail.
            var param = Expression.Parameter(typeof(T), "p");
            ExpressionVisitor parameterModifier = new ParameterRebinder(param, left.Parameters.Single());
            ExpressionVisitor rightModifier = new ParameterRebinder(param, right.Parameters.Single());

            // 创建并返回新的 Lambda 表达式。 
            Expression body1 = parameterModifier.Visit(left.Body);
            Expression body2 = rightModifier.Visit(right.Body);
            // Expression.AndAlso and Expression.OrElse short-circuit: the right side is evaluated
            // only when the left does not decide the result.
            Expression<Func<T, bool>> newLambda = Expression.Lambda<Func<T, bool>>(merge(body1, body2), param);
            return newLambda;
        }

        private class ParameterRebinder : ExpressionVisitor
        {

            private readonly Expression replacement;
            private readonly Expression original;


            public ParameterRebinder(Expression replacement, Expression original)
            {
                this.replacement = replacement;
                this.original = original;
            }

            public override Expression Visit(Expression node)
            {
                // Matching is by reference, so only the exact ParameterExpression object given as
                // original is swapped; any other parameter, even one with the same name and type,
                // is visited unchanged.
                return (node == original) ? replacement : base.Visit(node);
            }
        }
        #endregion Lambda



        #region 类型转换
        /// <summary>
        /// Object 转 String
        /// </summary>
        /// <param name="value">Object</param>
        /// <returns></returns>
        public static string ObjToString(this object value)
        {
            // Null maps to the empty string, which every ObjTo helper then fails to parse and so
            // turns into its fallback value.
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// Object 是否非空
        /// </summary>
        /// <param name="value">Object</param>
        /// <returns></returns>
        public static bool IsNotEmpty(this object value)
        {
            // False for null and for any object whose ToString is empty, such as an empty string
            // or DBNull.Value.
            return value.ObjToString() != "";
        }

        /// <summary>
        /// Object 转 Byte
        /// </summary>
        /// <param name="value">Object</param>
        /// <param name="error">转换失败后返回值</param>
        /// <returns></returns>
        public static byte ObjToByte(this object value, byte error = 0)
        {
            byte data;
            return byte.TryParse(value.ObjToString(), out data) ? data : error;
        }

        /// <summary>
        /// Object 转 bool
        /// </summary>
        /// <param name="value">Object</param>
        /// <param name="error">转换失败后返回值</param>
        /// <returns></returns>
        public static bool ObjToBool(this object value, bool error = false)
        {
            bool data;
            // Accepts "true" or "false" in any case first, then the integers 1 and 0; text such as
            // "yes" or "2" returns the fallback. The -1 argument binds to the int overload, so the
            // text goes through its comma splitting and "x,1" reads as true.
            if (bool.TryParse(value.ObjToString(), out data))
                return data;
            if (value.ObjToInt32(-1) == 1)
                return true;
            if (value.ObjToInt32(-1) == 0)
                return false;
            return error;
        }

        /// <summary>
        /// Object 转 Int16
        /// </summary>
        /// <param name="value">Object</param>
        /// <param name="error">转换失败后返回值</param>
        /// <returns></returns>
        public static short ObjToInt16(this object value, short error = 0)
        {
            short data;
            return short.TryParse(value.ObjToString(), out data) ? data : error;
        }

        /// <summary>
        /// Object 转 Int16?
        /// </summary>
        /// <param name="value">Object</param>
        /// <param name="error">转换失败后返回值</param>
        /// <returns></returns>
        public static short? ObjToInt16(this object value, short? error = null)
        {
            short data;
            return short.TryParse(value.ObjToString(), out data) ? data : error;
        }

        /// <summary>
        /// Object 转 Int32
        /// </summary>
        /// <param name="value">Object</param>
        /// <param name="error">转换失败后返回值</param>
        /// <returns></returns>
        public static int ObjToInt32(this object value, int error = 0)
        {
            var str = value.ObjToString();
            // Only the text after the last comma is parsed: "1,234" becomes "234" and gives 234,
            // while a value with no comma is parsed whole.
            var strArr = str.Split(',');
            str = strArr[strArr.Length - 1];
            int data;
            return int.TryParse(str, out data) ? data : error;
        }
        /// <summary>
        /// Object 转 Int32?
        /// </summary>
        /// <param name="value">Object</param>
        /// <param name="error">转换失败后返回值</param>
        /// <returns></returns>
        public static int? ObjToInt32(this object value, int? error = null)
        {
            int data;
            // This nullable overload parses the whole text with no comma splitting, so "1,234"
            // gives the fallback here rather than 234; null or empty input also gives the
            // fallback.
            return !value.IsNotEmpty() ? error : (int.TryParse(value.ObjToString(), out data) ? data : error);
        }

        /// <summary>
        /// Object 转 Int64
        /// </summary>
        /// <param name="value">Object</param>
        /// <param name="error">转换失败后返回值</param>
        /// <returns></returns>
        public static long ObjToInt64(this object value, long error = 0)
        {
            long data;
            return long.TryParse(value.ObjToString(), out data) ? data : error;
        }

        /// <summary>
        /// Object 转 Int64?
        /// </summary>
        /// <param name="value">Object</param>
        /// <param name="error">转换失败后返回值</param>
        /// <returns></returns>
        public static long? ObjToInt64(this object value, long? error = null)
        {
            long data;
            return long.TryParse(value.ObjToString(), out data) ? data : error;
        }

        /// <summary>
        /// Object 转 Decimal
        /// </summary>
        /// <param name="value"></param>
        /// <param name="error">转换失败后返回值</param>
        /// <returns></returns>
        public static decimal ObjToDecimal(this object value, decimal error = 0)
        {
            decimal data;
            return decimal.TryParse(value.ObjToString(), out data) ? data : error;
        }

        /// <summary>
        /// Object 转 Decimal?
        /// </summary>
        /// <param name="value"></param>
        /// <param name="error">转换失败后返回值</param>
        /// <returns></returns>
        public static decimal? ObjToDecimal(this object value, decimal? error = 0)
        {
            decimal data;
            // The fallback defaults to 0, not null, so a failed parse returns 0 unless the caller
            // passes null.
            return decimal.TryParse(value.ObjToString(), out data) ? data : error;
        }

        /// <summary>
        /// 转换日期
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ObjToDate(this object value)
        {
            // Unlike the other helpers this one has no fallback: DateTime.Parse uses the current
            // culture and throws FormatException on text it cannot read, including the empty
            // string from a null value.
            return DateTime.Parse(value.ObjToString());
        }

        /// <summary>
        /// 转换时间戳
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static int ToStamp(this DateTime date)
        {
            // Counts whole days since 1970-01-01 and adds one, dropping the time of day:
            // 1970-01-01 gives 1 and 1970-01-03 15:00 gives 3. Dates before 1970 give zero or
            // negative numbers, and DateTimeKind is not considered.
            var time = date - new DateTime(1970, 1, 1);
            return time.Days + 1;
        }

        /// <summary>
        /// 转换时间戳
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static long ToLongStamp(this DateTime date)
        {
            var time = date - new DateTime(1970, 1, 1);
            // Ticks are 100-nanosecond units, so a date one day after 1970-01-01 gives
            // 864000000000; ToDateTime(long) turns the count back into the same date and time.
            return time.Ticks;
        }

        /// <summary>
        /// 转换时间
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(this int timestamp)
        {
            // Inverse of ToStamp: subtracting one undoes its offset, so 1 gives 1970-01-01 and 3
            // gives 1970-01-03, both at midnight.
            return new DateTime(1970, 1, 1).AddDays(timestamp - 1);
        }

        /// <summary>
        /// 转换时间
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="isNull">为0时是否返回null</param>
        /// <returns></returns>
        public static DateTime? ToDateTime(this int timestamp, bool isNull = true)
        {
            // A call with only the timestamp binds to the overload without the optional flag, so
            // this one is reached only when isNull is passed; with isNull true, zero gives null
            // instead of 1969-12-31.
            if (timestamp == 0 && isNull)
                return null;
            return new DateTime(1970, 1, 1).AddDays(timestamp - 1);
        }

        /// <summary>
        /// 转换时间
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(this long timestamp)
        {
            // Adds the count as ticks to 1970-01-01, reversing ToLongStamp; a result past the
            // DateTime range throws ArgumentOutOfRangeException.
            return new DateTime(1970, 1, 1).AddTicks(timestamp);
        }

        /// <summary>
        /// 转换时间
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="isNull">为0时是否返回null</param>
        /// <returns></returns>
        public static DateTime? ToDateTime(this long timestamp, bool isNull = true)
        {
            // Zero maps to null only when isNull is true; otherwise it gives 1970-01-01 itself.
            if (timestamp == 0 && isNull)
                return null;
            return new DateTime(1970, 1, 1).AddTicks(timestamp);
        }

        /// <summary>
        /// 中文大写转阿拉伯数字
        /// </summary>
        /// <param name="chinese">中文大写数字</param>
        /// <returns>数字</returns>
        public static double ToNumber(this string chinese)
        {
            // Null or empty input is read as zero rather than as an error.
            if (string.IsNullOrEmpty(chinese))
                return 0;
            // 如果chinese已经是纯数字型的，则直接转换

            bool IsNumeric(string s)
            {
                foreach (char c in s) if ((c < '0' || c > '9') && c != '.')
                        return false;
                return true;
            }

            // Text made only of ASCII digits and dots goes straight to double.Parse, which throws
            // for text such as "1.2.3" that passes the character check.
            if (IsNumeric(chinese))
            {
                return double.Parse(chinese);
            }

            string[,] pattern =
                {
                    {@"零(仟|佰|拾)", "0"},
                    {@"零(亿|万)", "@"},
                    {@"亿万", "亿"},
                    {@"零+", "0"},
                    {@"零(?=\.)", "0"},
                    {@"^拾", "1拾"},
                    {@"^一(?=万|亿)", ""},
                    {@"亿@万@", "亿"},
                    {@"零?\.", "."}
                };

            // Each character of source maps to the character at the same index of target, so the
            // two strings must stay the same length; 两 becomes 2 and 〇 becomes 0.
            const string source = @"零一二三四五六七八九壹贰叁肆伍陆柒捌玖貮两〇";
            const string target = @"0123456789123456789220";

            double result;
            string tmp = chinese;


            for (int i = 0; i < source.Length; i++)
            {
                tmp = tmp.Replace(source[i], target[i]);
            }

            // Patterns run in array order, each on the output of the one before, so reordering the
            // rows changes the result.
            for (int i = 0; i < pattern.GetLength(0); i++)
            {
                tmp = Regex.Replace(tmp, pattern[i, 0], pattern[i, 1], RegexOptions.IgnoreCase);
            }

            // 拾佰仟 scale the digit before them; 万 scales the part since the last 亿, 亿 all before it.
            try
            {
                // digit holds the last digit seen, section the amount below 万 built from 拾佰仟, and
                // result the amount already scaled by 万 or 亿.
                double section = 0, digit = 0;
                result = 0;
                foreach (char c in tmp)
                {
                    // The index in 拾佰仟 is the power of ten less one: 拾 is 0 for 10, 佰 is 1 for
                    // 100, 仟 is 2 for 1000.
                    int pos = "拾佰仟".IndexOf(c);
                    if (c >= '0' && c <= '9')
                        digit = c - '0';
                    else if (pos >= 0)
                    {
                        // Trace of 壹仟零伍, which reads 1仟05 after replacement: 1 sets digit, 仟 adds
                        // 1 × 10^3 to section, 0 and then 5 overwrite digit, and the final add
                        // gives 1005.
                        section += digit * Math.Pow(10, pos + 1);
                        digit = 0;
                    }
                    else if (c == '万')
                    {
                        // For 3万2仟: 3 and then 万 add 30000 to result, 2仟 puts 2000 in section, and
                        // the final add gives 32000.
                        result += (section + digit) * 10000;
                        section = digit = 0;
                    }
                    else if (c == '亿')
                    {
                        // 亿 multiplies everything read so far, including earlier 万 parts, by
                        // 100000000.
                        result = (result + section + digit) * 100000000;
                        section = digit = 0;
                    }
                    else
                        throw new FormatException(c.ToString());
                }
                // Adds the trailing section and any last digit with no unit, such as the 5 in
                // 1仟05.
                result += section + digit;
            }
            catch (Exception exc)
            {
                // Any failure in the loop, including the FormatException for a character other
                // than a digit or one of 拾佰仟万亿, is rethrown as FormatException carrying the
                // original text, with the cause as inner exception.
                throw new FormatException("不合法的中文大写数字：" + chinese, exc);
            }
            return result;
        }

        /// <summary>
        /// 阿拉伯数字转中文大写
        /// </summary>
        /// <param name="num">数字</param>
        /// <returns>中文大写数字</returns>
        public static string ToChinese(this decimal num)
        {
            string str;
            const string f = "零";

            // Two fixed decimals make the last three characters always hundredths, tenths and the
            // point: 1005.2 becomes "1005.20".
            str = num.ToString("f2");
            string dig = "零壹贰叁肆伍陆柒捌玖";
            // Read from the right: j counts characters from the end of str and picks
            // unit[unit.Length - 1 - j], so j 0 is 分, 1 is 角, 2 is @ for the decimal point, 3 is
            // 元, and so on up to the leftmost 万.
            string unit = "万仟佰拾亿仟佰拾万仟佰拾元@角分";
            string dst = "";
            int j = 0;
            // The loop stops once j passes all 17 units, so at most 14 integer digits are written
            // and any higher digits are dropped.
            for (int i = str.Length - 1; i >= 0; i--)
            {
                if (j >= unit.Length)
                    break;
                char c = str[i];
                // char.IsNumber also accepts non-ASCII digits; the index check skips those whose
                // offset from '0' falls outside 0 to 9, though j still advances.
                if (char.IsNumber(c))
                {
                    int idx = c - 48;
                    if (idx >= 0 && idx < dig.Length)
                    {
                        // A zero digit keeps its unit; the replacements below fold runs of zeros.
                        dst = dig[idx] + unit[unit.Length - 1 - j].ToString(CultureInfo.InvariantCulture) + dst;
                    }
                }
                else
                {
                    if (c != '.')
                    {
                        // Any other non-digit, such as a leading minus sign, ends the loop, so the
                        // sign is not written.
                        break;
                    }
                }
                j++;

            }
            // Trace for 1005.20: the loop builds 壹仟零佰零拾伍元贰角零分, 零佰零拾 folds to 零, 零[角分] turns 零分
            // into 零, and 零$ then drops it, giving 壹仟零伍元贰角. Longer zero runs are folded before
            // shorter ones, so the order matters.
            dst = Regex.Replace(dst, @"零仟零佰零拾", f);
            dst = Regex.Replace(dst, @"零仟零佰", f);
            dst = Regex.Replace(dst, @"零仟", f);
            dst = Regex.Replace(dst, @"零佰零拾", f);
            dst = Regex.Replace(dst, @"零佰", f);
            dst = Regex.Replace(dst, @"零拾", f);
            dst = Regex.Replace(dst, @"零角零分$", "");
            dst = Regex.Replace(dst, @"零[角分]", f);
            dst = Regex.Replace(dst, @"零$", "");
            dst = Regex.Replace(dst, @"拾零$", "拾");
            dst = Regex.Replace(dst, @"零+", f);
            dst = Regex.Replace(dst, @"零+万", "万");
            dst = Regex.Replace(dst, @"零+亿", "亿");
            dst = Regex.Replace(dst, @"零亿", "亿");
            dst = Regex.Replace(dst, @"亿万", "亿");
            dst = Regex.Replace(dst, @"零+元", "元");
            // A value below one yuan starts with 元 after zero folding, and this strips it with any
            // following 零: 0.50 gives 伍角 and 0 gives an empty string.
            dst = Regex.Replace(dst, @"^元零?", "");
            // A leading 壹拾 is shortened to 拾, so 10 gives 拾元.
            dst = Regex.Replace(dst, @"^壹拾", "拾");
            return dst;
        }

        /// <summary>
        /// 阿拉伯数字转中文大写
        /// </summary>
        /// <param name="num">数字</param>
        /// <returns>中文大写数字</returns>
        public static string ToChinese(this int num)
        {
            // Builds the text from the lowest digit up, prepending each digit and its unit; the
            // loop count is the length of num's decimal text.
            string szStr = "";
            var leng = System.Convert.ToString(num).Length;
            for (int i = 1; i <= leng; i++)
            {
                // A unit is written for a non-zero digit, for position 5 (萬) when that digit or
                // any of the three above it is non-zero, and always for position 9 (億). Trace of
                // 10203: 三, then 零 for the zero ten, 二百, 零 for the zero thousand, and 一萬, giving
                // 一萬零二百零三.
                if (num % 10 != 0 || (i == 5 && num % 10000 != 0) || i == 9)
                    szStr = ((i == 1) ? "" : ((i == 2) ? "十" : ((i == 3) ? "百" : ((i == 4) ? "千" : ((i == 5) ? "萬" :
                     ((i == 6) ? "十" : ((i == 7) ? "百" : ((i == 8) ? "千" : ((i == 9) ? "億" : "十"))))))))) + szStr;
                switch (num % 10)
                {
                    // A zero adds 零 only when something is already written and it does not start
                    // with 零, 萬 or 億, so trailing zeros add nothing and a run of zeros gives one
                    // 零; 10 gives 一十.
                    case 0: if (szStr.Length > 0 && "零萬億".IndexOf(szStr[0]) < 0)
                            szStr = "零" + szStr; break;
                    case 1: szStr = "一" + szStr; break;
                    case 2: szStr = "二" + szStr; break;
                    case 3: szStr = "三" + szStr; break;
                    case 4: szStr = "四" + szStr; break;
                    case 5: szStr = "五" + szStr; break;
                    case 6: szStr = "六" + szStr; break;
                    case 7: szStr = "七" + szStr; break;
                    case 8: szStr = "八" + szStr; break;
                    case 9: szStr = "九" + szStr; break;
                }
                num = (num / 10);
            }
            return szStr;
        }

        #endregion

        #region Object/DataTable转换为Model
        /// <summary>
        /// DataTable转List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static List<T> DataTableToModel<T>(this DataTable dt)
        {
            // Returns null, not an empty list, for a null table or one with no rows.
            if (dt == null || dt.Rows.Count == 0)
                return null;
            List<T> List = new List<T>();
            foreach (DataRow dr in dt.Rows)
            {
                T model = dr.DataRowToModel<T>();
                // A row gives null when T is a reference type and no property matches a column,
                // and such rows are left out.
                if (model == null)
                    continue;
                List.Add(model);
            }

            return List;
        }

        /// <summary>
        /// 键名或列名去掉下划线后与属性名相同（不区分大小写），或等于属性的 Description
        /// </summary>
        private static Func<string, bool> IsMatch(PropertyInfo item)
        {
            var des = item.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            var propName = item.Name.Replace("_", "").ToLower();
            // Underscores and case are ignored on both sides, so a key "USER_NAME" matches a
            // property named UserName or User_Name. Without a DescriptionAttribute, des is null
            // and only the name test can match.
            return name => name.Replace("_", "").ToLower() == propName || name == des?.Description;
        }

        /// <summary>
        /// Dictionary转Model
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static T DicToModel<T>(this Dictionary<string, object> dic)
        {
            if (dic == null || dic.Count == 0)
                return default(T);
            T model = Activator.CreateInstance<T>();
            //先判断datatable列名在model类中是否存在
            var items = model.GetType().GetProperties().Where(item => dic.Keys.Any(IsMatch(item))
                || dic.Keys.Contains(item.GetCustomAttributes(typeof(KeyAttribute), false).FirstOrDefault().ObjToString()));
            // A property qualifies by the matching used below or through its KeyAttribute. If
            // none qualifies, the result is default(T), not an empty instance.
            if (items.Count() == 0)
                return default(T);

            // items is a deferred query, so the filter runs again here after the Count() call
            // above.
            foreach (var item in items)
            {
                // Enumerable.FirstOrDefault on a dictionary returns a default pair with null Key
                // and Value when nothing matches, so this nullable is never null. The Value null
                // check is what skips unmatched keys and null values. Matching drops underscores
                // from the key and the name and ignores case, so "user_name" fills UserName; a key
                // equal to the Description text also matches.
                var isMatch = IsMatch(item);
                KeyValuePair<string, object>? dicC = dic.FirstOrDefault(d => isMatch(d.Key));
                if (dicC == null || dicC.Value.Value == null)
                    continue;
                object value = null;
                Type t = item.PropertyType;
                if (t == typeof(string))
                {
                    value = dic[dicC.Value.Key].ObjToString();
                }
                else if (t == typeof(int))
                {
                    value = dic[dicC.Value.Key].ObjToInt32(0);
                }
                else if (t == typeof(byte))
                {
                    value = dic[dicC.Value.Key].ObjToByte();
                }
                else if (t == typeof(bool))
                {
                    value = dic[dicC.Value.Key].ObjToBool();
                }
                else if (t == typeof(decimal))
                {
                    value = dic[dicC.Value.Key].ObjToDecimal(0m);
                }
                else if (t == typeof(int?))
                {
                    value = dic[dicC.Value.Key].ObjToInt32(0);
                    // Zero, including text that failed to parse, becomes null for int? properties.
                    value = value.Equals(0) ? null : value;
                }
                else if (t == typeof(decimal?))
                {
                    value = dic[dicC.Value.Key].ObjToDecimal(0m);
                    value = value.Equals(0m) ? null : value;
                }
                else if (t == typeof(long?))
                {
                    value = dic[dicC.Value.Key].ObjToInt64(0L);
                    value = value.Equals(0L) ? null : value;
                }
                else if (t == typeof(DateTime))
                {
                    // DateTime.Parse throws FormatException for unreadable text, and the exception
                    // escapes DicToModel.
                    value = dic[dicC.Value.Key].ObjToDate();
                }
                else if (t == typeof(double))
                {
                    value = (double)dic[dicC.Value.Key].ObjToDecimal(0m);
                }
                else if (item.PropertyType.IsEnum)
                {
                    // The value goes through Convert.ToInt32, so 2 or "2" works but text of
                    // letters throws FormatException; a number that no member has is still
                    // accepted.
                    value = Enum.Parse(item.PropertyType, Convert.ToInt32(dic[dicC.Value.Key]) + "");
                }
                else
                {
                    // Any other property type is converted by SetValue below.
                    model.SetValue(item, dic[dicC.Value.Key]);
                    continue;
                }

                item.SetValue(model, value, null);

            }
            return model;
        }

        /// <summary>
        /// Dictionary转Model
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dic"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static T DicToModel<T>(this Dictionary<string, object> dic, T model)
        {
            // Fills the passed model instead of creating one, but still returns default(T), not
            // the model, when dic is empty or no property qualifies.
            if (dic == null || dic.Count == 0)
                return default(T);
            //先判断datatable列名在model类中是否存在
            var items = model.GetType().GetProperties().Where(item => dic.Keys.Any(IsMatch(item))
                || dic.Keys.Contains(item.GetCustomAttributes(typeof(KeyAttribute), false).FirstOrDefault().ObjToString()));
            if (items.Count() == 0)
                return default(T);

            foreach (var item in items)
            {
                var isMatch = IsMatch(item);
                KeyValuePair<string, object>? dicC = dic.FirstOrDefault(d => isMatch(d.Key));
                if (dicC == null || dicC.Value.Value == null)
                    continue;
                object value = null;
                Type t = item.PropertyType;
                if (t == typeof(string))
                {
                    value = dic[dicC.Value.Key].ObjToString();
                }
                else if (t == typeof(int))
                {
                    value = dic[dicC.Value.Key].ObjToInt32(0);
                }
                else if (t == typeof(byte))
                {
                    value = dic[dicC.Value.Key].ObjToByte();
                }
                else if (t == typeof(bool))
                {
                    value = dic[dicC.Value.Key].ObjToBool();
                }
                else if (t == typeof(decimal))
                {
                    value = dic[dicC.Value.Key].ObjToDecimal(0m);
                }
                else if (t == typeof(int?))
                {
                    value = dic[dicC.Value.Key].ObjToInt32(0);
                    value = value.Equals(0) ? null : value;
                }
                else if (t == typeof(decimal?))
                {
                    value = dic[dicC.Value.Key].ObjToDecimal(0m);
                    value = value.Equals(0m) ? null : value;
                }
                else if (t == typeof(long?))
                {
                    value = dic[dicC.Value.Key].ObjToInt64(0L);
                    value = value.Equals(0L) ? null : value;
                }
                else if (t == typeof(DateTime))
                {
                    value = dic[dicC.Value.Key].ObjToDate();
                }
                else if (t == typeof(double))
                {
                    value = (double)dic[dicC.Value.Key].ObjToDecimal(0m);
                }
                else if (item.PropertyType.IsEnum)
                {
                    value = Enum.Parse(item.PropertyType, Convert.ToInt32(dic[dicC.Value.Key]) + "");
                }
                else
                {
                    model.SetValue(item, dic[dicC.Value.Key]);
                    continue;
                }

                item.SetValue(model, value, null);

            }
            return model;
        }

        /// <summary>
        /// DataRowToModel
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static T DataRowToModel<T>(this DataRow dr)
        {
            if (dr == null)
                return default(T);
            T model = Activator.CreateInstance<T>();
            //先判断datatable列名在model类中是否存在
            var items = model.GetType().GetProperties().Where(item => dr.Table.Columns.Cast<DataColumn>().Select(d => d.ColumnName).Any(IsMatch(item))
                || dr.Table.Columns.Contains(item.GetCustomAttributes(typeof(KeyAttribute), false).FirstOrDefault().ObjToString()));
            if (items.Count() == 0)
                return default(T);

            foreach (var item in items)
            {
                var isMatch = IsMatch(item);
                // Takes the first column that matches; when several columns normalize to the same
                // name, the later ones are ignored.
                DataColumn dc = dr.Table.Columns.Cast<DataColumn>().FirstOrDefault(d => isMatch(d.ColumnName));
                if (dc == null)
                    continue;
                #region 验证是否item存在
                // The matched property is looked up again by its own name, so a column like
                // "user_name" fills UserName.
                PropertyInfo info = typeof(T).GetProperty(item.Name,
                                    BindingFlags.IgnoreCase |
                                    BindingFlags.Public |
                                    BindingFlags.Instance);
                if (info == null)
                    continue;
                #endregion

                #region 对model的属性值进行赋值
                // SetValue leaves the property untouched when the cell is DBNull, so the value
                // from the property's initializer stays.
                model.SetValue(info, dr[dc.ColumnName]);

                #endregion
            }
            return model;
        }

        /// <summary>
        /// SetValue
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        /// <param name="info"></param>
        /// <param name="value"></param>
        public static void SetValue<T>(this T model, PropertyInfo info, object value)
        {
            object obj = null;
            // Null and DBNull return before any change, so the property keeps its current value.
            if (value == null || value.GetType() == typeof(System.DBNull))
                return;
            Type t = info.PropertyType;
            if (t == typeof(string))
            {
                obj = Convert.ToString(value);
            }
            else if (t == typeof(int))
            {
                obj = value.ObjToInt32(0);
            }
            else if (t == typeof(byte))
            {
                obj = value.ObjToByte();
            }
            else if (t == typeof(bool))
            {
                obj = value.ObjToBool();
            }
            else if (t == typeof(decimal))
            {
                obj = value.ObjToDecimal(0m);
            }
            else if (t == typeof(int?))
            {
                obj = value.ObjToInt32(0);
                // The null test looks at the incoming value, not the converted one, so a boxed int
                // 0 gives null while the text "0" stores 0.
                obj = value.Equals(0) ? null : obj;
            }
            else if (t == typeof(byte?))
            {
                obj = value.ObjToByte();
                obj = value.Equals(0) ? null : obj;
            }
            else if (t == typeof(decimal?))
            {
                obj = value.ObjToDecimal(0m);
                obj = value.Equals(0) ? null : obj;
            }
            else if (t == typeof(long?))
            {
                obj = value.ObjToInt64(0L);
                obj = value.Equals(0L) ? null : obj;
            }
            else if (t == typeof(DateTime))
            {
                obj = value.ObjToDate();
            }
            else if (t == typeof(double))
            {
                obj = (double)value.ObjToDecimal(0m);
            }
            else if (info.PropertyType.IsEnum)
            {
                // Enums go through Convert.ToInt32 and Enum.Parse and are set directly; a value
                // holding a name rather than a number throws FormatException.
                model.GetType().GetProperty(info.Name)
                    .SetValue(model, Enum.Parse(info.PropertyType, Convert.ToInt32(value) + ""), null);
                return;
            }
            else
            {
                // The text is kept where the property takes it; otherwise the value itself when it
                // fits, else the text through the type's converter.
                obj = Convert.ToString(value);
                if (!t.IsInstanceOfType(obj))
                    obj = t.IsInstanceOfType(value) ? value : TypeDescriptor.GetConverter(t).ConvertFromString((string)obj);
            }
            // The property is looked up by name on the runtime type, so a model typed as a base
            // class still sets the property on the derived object.
            model.GetType()
                .GetProperty(info.Name)
                .SetValue(model, obj, null);

        }

        /// <summary>
        /// 克隆Model
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        /// <returns></returns>
        public static T Clone<T>(this T model) where T : class
        {
            // Copies through JSON text, so only what Json.NET serializes is carried over and the
            // copy shares no object references with the source; null gives null.
            string Json = JsonConvert.SerializeObject(model);
            T m = JsonConvert.DeserializeObject<T>(Json);
            return m;
        }

        /// <summary>
        /// 克隆List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        /// <returns></returns>
        public static List<T> Clone<T>(this List<T> model)
        {
            string Json = JsonConvert.SerializeObject(model);
            List<T> m = JsonConvert.DeserializeObject<List<T>>(Json);
            return m;
        }

        /// <summary>
        /// 克隆集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="models"></param>
        /// <returns></returns>
        public static List<T> Clone<T>(this IEnumerable<T> models)
        {
            // Any sequence comes back as a List<T>, and a lazy sequence is enumerated once by the
            // serializer.
            string Json = JsonConvert.SerializeObject(models);
            List<T> m = JsonConvert.DeserializeObject<List<T>>(Json);
            return m;
        }
        #endregion Object/DataTable转换为Model

        #region Json
        /// <summary>
        /// 对象转换为Json字符串
        /// </summary>
        /// <param name="Obj">要转换的对象</param>
        /// <param name="WithFormat">排版</param>
        /// <param name="WithNull">输出Null值</param>
        /// <param name="UseCamelCase">驼峰</param>
        /// <returns></returns>
        public static string ToJson(this object Obj, bool WithFormat = true, bool WithNull = true, bool UseCamelCase = false)
        {
            // Null gives an empty string rather than the JSON text null.
            if (Obj == null)
            {
                return string.Empty;
            }
            JsonSerializer JsSer = new JsonSerializer();
            //是否输出空值
            if (WithNull)
            {
                // Null members and members holding default values are both written out.
                JsSer.NullValueHandling = NullValueHandling.Include;
                JsSer.DefaultValueHandling = DefaultValueHandling.Include;
            }
            else
            {
                // Only null members are dropped; DefaultValueHandling keeps its default, so zeros
                // and false are still written.
                JsSer.NullValueHandling = NullValueHandling.Ignore;
            }
            using (var sw = new System.IO.StringWriter())
            {
                using (var writer = new JsonTextWriter(sw))
                {
                    //排版json输出字符串(会消耗性能)
                    if (WithFormat)
                        writer.Formatting = Newtonsoft.Json.Formatting.Indented;
                    //是否使用驼峰
                    //.net默认输出的json 是使用大写开头的
                    if (UseCamelCase)
                    {
                        JsSer.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
                    }
                    JsSer.Serialize(writer, Obj);
                    // Pushes any buffered text into the StringWriter before it is read.
                    writer.Flush();
                    return sw.ToString();
                }
            }
        }

        /// <summary>
        /// Json字符串转换为对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="JsonStr"></param>
        /// <returns></returns>
        public static T JsonTo<T>(this string JsonStr) where T : class, new()
        {
            // Empty or whitespace text gives null instead of letting the parser throw.
            if (string.IsNullOrWhiteSpace(JsonStr))
                return null;
            return JsonConvert.DeserializeObject<T>(JsonStr);
        }
        #endregion Json
    }
}
