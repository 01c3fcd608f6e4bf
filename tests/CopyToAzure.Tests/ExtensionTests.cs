/*
 * Pins down the string and dictionary extension helpers with worked examples: node codes, FallsIn
 * criteria, parameter text in both directions, placeholder filling, name-case conversion and size
 * text.
 */
using System;
using System.Collections.Generic;
using JALRATO.Helper.Extension;
using Xunit;

namespace CopyToAzure.Tests
{
    public class ExtensionTests
    {
        [Fact]
        public void NodeCodes_SplitOnTheirSeparators()
        {
            // For "a.b.c", Root and Leaf are the first and last segments, Family drops the last
            // one, Child drops the first one, and Parent is the segment just before the leaf.
            Assert.Equal("a", "a.b.c".Root());
            Assert.Equal("c", "a.b.c".Leaf());
            Assert.Equal("a.b", "a.b.c".Family());
            Assert.Equal("b.c", "a.b.c".Child());
            Assert.Equal("b", "a.b.c".Parent());
            // FormatNode drops the first segment and puts each remaining one in brackets, but a
            // code ending in ".*" comes back unchanged.
            Assert.Equal("[a].[b]", "x.a.b".FormatNode());
            Assert.Equal("a.*", "a.*".FormatNode());
            Assert.Equal("v1.txt", "dir/v1.txt".TreeLeaf());
            Assert.Equal("dir", "dir/v1.txt".TreeRoot());
        }

        /// <summary>
        /// These rows show the criteria syntax: "A..C" is a range, a leading "!" negates, "|"
        /// separates alternatives and "&lt;ALL&gt;" matches anything. A null value matches nothing,
        /// and with caseFree false, "b" does not match "B".
        /// </summary>
        [Theory]
        [InlineData("B", "A..C", true)]
        [InlineData("D", "A..C", false)]
        [InlineData("D", "!A..C", true)]
        [InlineData("b", "A|B", true)]
        [InlineData("b", "A|B", false, false)]
        [InlineData("x", "!x", false)]
        [InlineData("y", "!x", true)]
        [InlineData("", "!", true)]
        [InlineData("any", "<ALL>", true)]
        [InlineData(null, "a", false)]
        public void FallsIn_FollowsTheCriteriaList(string value, string criteria, bool expected, bool caseFree = true)
        {
            Assert.Equal(expected, value.FallsIn(criteria, caseFree));
        }

        [Fact]
        public void SplitToParaDic_KeysTheTextBeforeTheFirstEquals()
        {
            // Each "&" segment is keyed by the text before its first "=", so "a=b=c" keeps "b=c".
            // "X=1" and "x=2" share one key and the first value wins, while "loose" lands under
            // the empty key.
            var dic = "a=b=c&X=1&loose&x=2".SplitToParaDic();
            Assert.Equal("b=c", dic["a"]);
            Assert.Equal("1", dic["x"]);
            Assert.Equal("loose", dic[string.Empty]);
            Assert.Equal(new[] { "key" }, "Key=V".SplitToParaDicBySemiColon().Keys);
        }

        [Fact]
        public void SplitToParaDicByByDelimiter_KeepsOneKeyForSegmentsThatTrimAlike()
        {
            // Segments are trimmed, so "a" and " a" make a single key. Here a segment without "="
            // becomes a key itself, unlike SplitToParaDic.
            var dic = "a, a,k=v".SplitToParaDicByByDelimiter(",");
            Assert.Equal(new[] { "a", "k" }, dic.Keys);
            Assert.Equal("v", dic["k"]);
            Assert.Equal(new[] { "a" }, "a; a".SplitToParaDicByByDelimiter(new[] { ';' }).Keys);
        }

        [Fact]
        public void DecorateWithDictionary_ReplacesEveryPlaceholder()
        {
            Assert.Equal("x  y  z", "x [a] y [b] z".DecorateWithDictionary((Dictionary<string, object>)null, false, "-"));
            Assert.Equal("x  y  z", "x [a] y [b] z".DecorateWithDictionary((Dictionary<string, string>)null, false, "-"));
            var objects = new Dictionary<string, object> { { "a", 1 } };
            Assert.Equal("1 ?", "[a] [b]".DecorateWithDictionary(objects, false, "?"));
            // Passing true fills "{a}" but leaves "[b]" as it is, so the flag switches from
            // bracket placeholders to brace placeholders.
            Assert.Equal("1 [b]", "{a} [b]".DecorateWithDictionary(objects, true));
            Assert.Equal("x  y", "x [n] y".DecorateWithDictionary(new Dictionary<string, object> { { "n", null } }));
            var texts = new Dictionary<string, string> { { "a", "" } };
            // With the last flag set, an empty value gives "!", and an unknown name with an empty
            // fallback stays bracketed.
            Assert.Equal("! [b]", "[a] [b]".DecorateWithDictionary(texts, false, "", true));
            Assert.Equal(DateTime.Today.ToString("yyyy0MM"), "[$CM]".DecorateWithDictionary(texts));
        }

        [Fact]
        public void ExtractTransformationRulesFromDictionary_StripsTheBoxedTableName()
        {
            var rules = new Dictionary<string, string> { { "[sheet].col1", "[dest]" }, { "other.col2", "x" } }
                .ExtractTransformationRulesFromDictionary("[sheet]");
            Assert.Equal(new[] { "col1" }, rules.Keys);
            Assert.Equal("dest", rules["col1"]);
        }

        [Fact]
        public void NameConversions_FollowTheCaseRules()
        {
            Assert.Equal("OrderNo", "ORDER_NO".PascalConv());
            Assert.Equal("orderNo", "orderNo".PascalConv());
            Assert.Equal("Order No", "ORDER_NO".ToSentence());
            Assert.Equal("Order No", "OrderNo".ToSentence());
            Assert.Equal("ORDER_NO", "OrderNo".DBColumnName());
            Assert.Equal("_orderNo", "OrderNo".GuessFieldName());
        }

        [Fact]
        public void SizeSuffix_UsesBinaryUnits()
        {
            Assert.Equal("1.5 KB", 1536L.SizeSuffix());
            Assert.Equal("-1.5 KB", (-1536L).SizeSuffix());
            Assert.Equal("0.0 bytes", 0L.SizeSuffix());
            // 1023999 bytes is 999.999 KB, which rounds to 1000.00 at two places. The expected
            // "0.98 MB" (1023999 / 1048576 ≈ 0.977) shows that such a value moves up one unit.
            Assert.Equal("0.98 MB", 1023999L.SizeSuffix(2));
            Assert.Throws<ArgumentOutOfRangeException>(() => 1L.SizeSuffix(-1));
        }

        [Fact]
        public void ToParametersString_DropsEmptyValuesOnRequest()
        {
            var texts = new Dictionary<string, string> { { "a", "1" }, { "b", "0" }, { "c", null } };
            Assert.Equal("a=1&b=0&c=", texts.ToParametersString());
            // With the flag set, null and "0" values are dropped. In the object overload, 0,
            // DBNull and "" are dropped too.
            Assert.Equal("a=1", texts.ToParametersString(true));
            var objects = new Dictionary<string, object> { { "a", 1 }, { "b", 0 }, { "c", DBNull.Value }, { "d", "" } };
            Assert.Equal("a=1", objects.ToParametersString(true));
            Assert.Equal("a=1&b=", new Dictionary<string, object> { { "a", 1 }, { "b", null } }.ToParametersString());
            Assert.Equal("a=1", new Dictionary<string, string>().Merge(objects, true).ToParametersString(true));
        }

        [Fact]
        public void DictionaryLookups_FallBackAsDescribed()
        {
            var dic = new Dictionary<string, string> { { "a", "top" }, { "$id", "7" } };
            // GetValueByHierarchyKey finds "top" under the root "a" when the full code "a.b.c" is
            // absent, and DefaultValue gives the "$id" value here.
            Assert.Equal("top", dic.GetValueByHierarchyKey("a.b.c"));
            Assert.Equal("7", dic.DefaultValue());
            Assert.Equal("7", dic.GetSystemKey("$id", "none"));
            Assert.Equal("none", dic.GetValueByKey("missing", "none"));
            // RemoveSystemKey drops the "$"-keyed entry and keeps the rest.
            Assert.Equal(new[] { "a" }, dic.RemoveSystemKey().Keys);
            Assert.Equal("x", new Dictionary<string, string> { { "a", "x" }, { "b", "-" } }
                .TransformDictionary(new Dictionary<string, string> { { "b", "-" } })["a"]);
        }
    }
}
