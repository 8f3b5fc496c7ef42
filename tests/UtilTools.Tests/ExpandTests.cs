/*
 * Pins the behaviour of the Expand extension methods: enum descriptions, expression combining,
 * conversion with fallbacks, timestamps, Chinese numerals, mapping tables and dictionaries onto
 * models, JSON, and cloning. The nested types are fixtures. Outer.Color shares its name with
 * Color, so description lookup must tell them apart. Order carries a Description attribute and
 * names used to test key matching.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Xunit;

namespace UtilTools.Tests
{
    public class ExpandTests
    {
        public enum Color
        {
            [Description("红色")]
            Red = 1,
            Green = 2
        }

        public class Outer
        {
            public enum Color { [Description("蓝色")] Red = 1 }
        }

        public class Order
        {
            public long Number { get; set; }
            public Guid Key { get; set; }
            public float Rate { get; set; }
            public DateTime? Paid { get; set; }
            public string UserName { get; set; }
            [Description("备注")]
            public string Remark { get; set; }
        }

        public class User
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public decimal? Score { get; set; }
            public Color Color { get; set; }
        }

        public class Note
        {
            public string Title { get; set; }
            public string Text { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void EnumDescriptions()
        {
            // GetDescription returns the Description attribute text and falls back to the member
            // name when there is none, as for Green.
            Assert.Equal("红色", Color.Red.GetDescription());
            Assert.Equal("Green", Color.Green.GetDescription());
            Assert.Equal("红色", 1.GetString<Color>());
            Assert.Equal("Green", 2.GetDescription<Color>());
            // Dictionary keys are the numeric enum values, as strings or ints. A null selector
            // yields descriptions, while a selector replaces them, so value 1 maps to "Red".
            Assert.Equal(new Dictionary<string, string> { ["1"] = "红色", ["2"] = "Green" }, Expand.ToStringDictionary<Color>());
            Assert.Equal(new Dictionary<int, string> { [1] = "红色", [2] = "Green" }, Expand.ToIntDictionary<Color>(null));
            Assert.Equal("Red", Expand.ToIntDictionary<Color>(e => e.ToString())[1]);
            Assert.Equal("蓝色", Outer.Color.Red.GetDescription());
        }

        [Fact]
        public void ExpressionCombining()
        {
            // The two lambdas use different parameter names, x and y, so the combined expression
            // compiles only if one parameter serves both bodies. and(3) holds because 3 lies
            // between 1 and 5, and(7) fails, and or(7) and or(0) each satisfy one side.
            Expression<Func<int, bool>> above1 = x => x > 1;
            Expression<Func<int, bool>> below5 = y => y < 5;
            var and = above1.AndAlso(below5).Compile();
            var or = above1.OrElse(below5).Compile();
            Assert.True(and(3));
            Assert.False(and(7));
            Assert.True(or(7));
            Assert.True(or(0));

            var users = new[] { new User { Id = 1, Name = "tom" }, new User { Id = 2, Name = "tom" } };
            // Dictionary keys match property names regardless of case. The filled dictionary
            // selects only the user with Id 2, and the one with a blank name selects nobody.
            var filled = new Dictionary<string, object> { ["id"] = 2, ["NAME"] = "tom", ["score"] = null };
            var blank = new Dictionary<string, object> { ["id"] = 2, ["NAME"] = "", ["score"] = null };
            Assert.Equal(new[] { users[1] }, users.Where(filled.ToLambda<User>().Compile()));
            Assert.Equal(0, users.Count(blank.ToLambda<User>().Compile()));
        }

        [Fact]
        public void ValueConversions()
        {
            Assert.Equal("", ((object)null).ObjToString());
            Assert.True("x".IsNotEmpty());
            Assert.False(((object)null).IsNotEmpty());
            // Conversions return their fallback when the text does not fit the type: "300" exceeds
            // the byte range, so 9 comes back, and a nullable fallback yields null.
            Assert.Equal(200, "200".ObjToByte());
            Assert.Equal(9, "300".ObjToByte(9));
            // ObjToBool reads "True" and "1" as true and "0" as false, even against a true
            // fallback; unrecognised text such as "maybe" returns the fallback.
            Assert.True("True".ObjToBool());
            Assert.True("1".ObjToBool());
            Assert.False("0".ObjToBool(true));
            Assert.True("maybe".ObjToBool(true));
            Assert.Equal((short)-7, "-7".ObjToInt16((short)0));
            Assert.Null("x".ObjToInt16((short?)null));
            Assert.Equal(234, "1,234".ObjToInt32(0));
            Assert.Equal(-1, "a,b".ObjToInt32(-1));
            Assert.Null("1,234".ObjToInt32((int?)null));
            Assert.Equal(42, 42.ObjToInt32((int?)null));
            Assert.Equal(3, "".ObjToInt32((int?)3));
            Assert.Equal(9000000000L, "9000000000".ObjToInt64(0L));
            Assert.Null("x".ObjToInt64((long?)null));
            Assert.Equal(1.5m, "1.5".ObjToDecimal(0m));
            Assert.Equal(-1m, "x".ObjToDecimal(-1m));
            Assert.Equal(new DateTime(2024, 5, 6), "2024-05-06".ObjToDate());
        }

        [Fact]
        public void TimestampsRoundTrip()
        {
            var day = new DateTime(2024, 5, 6);
            Assert.Equal(1, new DateTime(1970, 1, 1, 14, 0, 0).ToStamp());
            // A date converted to a stamp and back must come out equal; a zero stamp with the flag
            // set gives null instead of a date.
            Assert.Equal(day, day.ToStamp().ToDateTime());
            Assert.Null(0.ToDateTime(true));

            var moment = new DateTime(2024, 5, 6, 7, 8, 9, 123);
            // The long stamp counts 100-nanosecond ticks from the Unix epoch, so one second gives
            // 10,000,000, and the round trip keeps the 123 milliseconds.
            Assert.Equal(10000000L, new DateTime(1970, 1, 1, 0, 0, 1).ToLongStamp());
            Assert.Equal(moment, moment.ToLongStamp().ToDateTime());
            Assert.Null(0L.ToDateTime(true));
        }

        [Fact]
        public void ChineseNumerals()
        {
            // Plain numerals write one zero digit for skipped places, as in 105 and 10001, and
            // group digits by ten-thousands and hundred-millions.
            var ints = new Dictionary<int, string>
            {
                [7] = "七", [12] = "一十二", [105] = "一百零五", [1000] = "一千", [1234] = "一千二百三十四",
                [10001] = "一萬零一", [123456789] = "一億二千三百四十五萬六千七百八十九"
            };
            foreach (var kv in ints)
                Assert.Equal(kv.Value, kv.Key.ToChinese());

            // Amounts use the capital digit set with currency units; a zero fraction adds no
            // fractional unit, as for 100, and 0.05 prints only its smallest unit.
            var money = new Dictionary<decimal, string>
            {
                [1.5m] = "壹元伍角", [12.34m] = "拾贰元叁角肆分", [100m] = "壹佰元", [1005m] = "壹仟零伍元",
                [100005m] = "拾万零伍元", [1000000m] = "壹佰万元", [0.05m] = "伍分",
                [123456789.12m] = "壹亿贰仟叁佰肆拾伍万陆仟柒佰捌拾玖元壹角贰分"
            };
            foreach (var kv in money)
                Assert.Equal(kv.Value, kv.Key.ToChinese());

            // ToNumber reads capital numerals, with or without a leading one before ten, and also
            // plain digit text such as 12.5; empty text gives 0.
            var numbers = new Dictionary<string, double>
            {
                ["壹佰贰拾叁"] = 123, ["拾贰"] = 12, ["壹仟零伍"] = 1005, ["叁万"] = 30000, ["伍万叁仟"] = 53000,
                ["壹拾贰万叁仟"] = 123000, ["壹亿零伍"] = 100000005, ["12.5"] = 12.5, [""] = 0
            };
            foreach (var kv in numbers)
                Assert.Equal(kv.Value, kv.Key.ToNumber());
            // Any character outside the numeral set raises FormatException, and its message ends
            // with the whole input.
            var ex = Assert.Throws<FormatException>(() => "壹佰X".ToNumber());
            Assert.Equal("不合法的中文大写数字：壹佰X", ex.Message);
        }

        [Fact]
        public void ModelMapping()
        {
            // Column names match properties regardless of case, the text "7" converts to int, and
            // int column values convert to the Color enum.
            var table = new DataTable();
            table.Columns.Add("id", typeof(string));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Score", typeof(object));
            table.Columns.Add("Color", typeof(int));
            table.Rows.Add("7", "Tom", 0, 2);
            table.Rows.Add("8", "Ann", DBNull.Value, 1);
            var users = table.DataTableToModel<User>();
            Assert.Equal(2, users.Count);
            Assert.Equal(7, users[0].Id);
            Assert.Equal("Tom", users[0].Name);
            Assert.Null(users[0].Score);
            Assert.Equal(Color.Green, users[0].Color);
            Assert.Equal(Color.Red, users[1].Color);

            // DicToModel converts text values to the property types. Given an existing instance,
            // it updates only the supplied keys and returns that same object. A dictionary that
            // matches no property gives null.
            var dic = new Dictionary<string, object> { ["Id"] = "5", ["Name"] = "Bob", ["Score"] = "2.5", ["Color"] = 1 };
            var user = dic.DicToModel<User>();
            Assert.Equal((5, "Bob", 2.5m, Color.Red), (user.Id, user.Name, user.Score, user.Color));
            var kept = new User { Id = 1, Name = "old" };
            Assert.Same(kept, new Dictionary<string, object> { ["Name"] = "new" }.DicToModel(kept));
            Assert.Equal("new", kept.Name);
            Assert.Null(new Dictionary<string, object> { ["Other"] = 1 }.DicToModel<User>());

            // Keys also match the snake_case form of a property name and its Description attribute
            // text, and Guid properties are parsed from text.
            var order = new Dictionary<string, object> { ["user_name"] = "tom", ["备注"] = "note", ["Key"] = "0f8fad5b-d9cb-469f-a165-70867728950e" }.DicToModel<Order>();
            Assert.Equal(("tom", "note", new Guid("0f8fad5b-d9cb-469f-a165-70867728950e")), (order.UserName, order.Remark, order.Key));

            var orders = new DataTable();
            orders.Columns.Add("Number", typeof(long));
            orders.Columns.Add("Rate", typeof(float));
            orders.Columns.Add("Paid", typeof(DateTime));
            orders.Rows.Add(9000000000L, 1.5f, new DateTime(2024, 5, 6, 7, 8, 9, 123));
            var row = orders.DataTableToModel<Order>()[0];
            Assert.Equal((9000000000L, 1.5f, new DateTime(2024, 5, 6, 7, 8, 9, 123)), (row.Number, row.Rate, row.Paid.Value));

            var target = new User { Name = "keep" };
            // SetValue converts text to the property type, and a DBNull value leaves the existing
            // Name untouched.
            target.SetValue(typeof(User).GetProperty("Id"), "12");
            target.SetValue(typeof(User).GetProperty("Name"), DBNull.Value);
            Assert.Equal((12, "keep"), (target.Id, target.Name));
        }

        [Fact]
        public void JsonAndCloning()
        {
            var note = new Note { Title = "a", Text = null, Count = 0 };
            // The flags control indentation, null members and camel casing. The default output is
            // indented, so it holds a line break, and a null object serialises to an empty string.
            Assert.Equal("{\"title\":\"a\",\"count\":0}", note.ToJson(WithFormat: false, WithNull: false, UseCamelCase: true));
            Assert.Equal("{\"Title\":\"a\",\"Text\":null,\"Count\":0}", note.ToJson(WithFormat: false));
            Assert.Contains(Environment.NewLine, note.ToJson());
            Assert.Equal(string.Empty, ((object)null).ToJson());

            var back = "{\"Title\":\"b\",\"Count\":3}".JsonTo<Note>();
            Assert.Equal(("b", 3), (back.Title, back.Count));

            // Clone yields a separate object with equal values, and cloning a list copies each
            // element rather than sharing it.
            var copy = note.Clone();
            Assert.NotSame(note, copy);
            Assert.Equal(note.Title, copy.Title);
            var list = new List<Note> { note };
            var listCopy = list.Clone();
            Assert.NotSame(list[0], listCopy[0]);
        }

        [Fact]
        public void ErrorPaths()
        {
            // Unparseable date text throws instead of returning a fallback. Blank JSON gives null,
            // and a table with columns but no rows gives null rather than an empty list.
            Assert.Throws<FormatException>(() => "not a date".ObjToDate());
            Assert.Null("  ".JsonTo<Note>());
            var empty = new DataTable();
            empty.Columns.Add("Id", typeof(int));
            Assert.Null(empty.DataTableToModel<User>());
        }
    }
}
