/*
 * Checks the JValue layer over LitJson: null or empty text, reading nested arrays and objects,
 * writing back to the same text, reading a value from a reader mid-stream, and writing objects
 * built in code.
 */
using LitJson;
using Xunit;

namespace ObvaLin.Tests
{
    public class JsonValuesTests
    {
        /// <summary>
        /// Covers an integer, a float, a string, a boolean, a null, an object and a nested array
        /// inside one array, plus a number under "id".
        /// </summary>
        const string Nested = "{\"a\":{\"b\":[1,2.5,\"x\",true,null,{\"c\":[3]},[7]]},\"id\":123}";

        [Fact]
        public void NullOrEmptyTextGivesNullThatReadsAsDefaults()
        {
            Assert.Null(JValue.FromJson(""));
            JValue data = JValue.FromJson(null);
            Assert.Null(data);
            // The readers are called on a null value and must give null, 0 and false rather than
            // throw.
            Assert.Null(data.Array("friends"));
            Assert.Equal(0, data.Int("stage"));
            Assert.False(data.Bool("hatsPassed"));
            Assert.Null(data.String("name"));
        }

        [Fact]
        public void FromJsonReadsNestedArraysAndObjectsKeepingANullItem()
        {
            JValue data = JValue.FromJson(Nested);
            JArray b = data.Object("a").Array("b");
            Assert.Equal(7, b.Count);
            Assert.Equal(1, b[0].Int());
            Assert.Equal(2.5f, b[1].Float());
            Assert.Equal("x", b[2].String());
            Assert.True(b[3].Bool());
            // The JSON null is kept as a null item, so the array still counts all seven entries.
            Assert.Null(b[4]);
            Assert.Equal(3, b.Object(5).Array("c")[0].Int());
            Assert.Equal(7, b[6].Array()[0].Int());
            // A number asked for as a string reads back as its text.
            Assert.Equal("123", data.String("id"));
        }

        [Fact]
        public void ToJsonWritesBackWhatWasRead()
        {
            Assert.Equal(Nested, JValue.FromJson(Nested).ToJson());
        }

        [Fact]
        public void ReadJsonValueReadsFromTheCurrentTokenAndStopsAfterTheValue()
        {
            var reader = new JsonReader("{\"tutorial\":{\"queue\":[[4],null]},\"next\":1}");
            reader.Read();
            reader.Read();
            // The three Reads stop at the object start, the "tutorial" property name, and the
            // start of its value. ReadJsonValue must consume up to the matching end, so the next
            // Read lands on "next".
            reader.Read();
            JObject tutorial = JValue.ReadJsonValue(reader) as JObject;
            Assert.Equal(2, tutorial.Array("queue").Count);
            Assert.True(reader.Read());
            Assert.Equal("next", reader.Value);
        }

        [Fact]
        public void WriteJsonWritesObjectsBuiltInCode()
        {
            var queue = new JArray(2);
            queue.Add(7);
            queue.Add(null);
            var data = new JObject { { "name", "Anna" } };
            data["queue"] = queue;
            // Assigning an existing key replaces its value but keeps its place, so "name" is still
            // written first.
            data["name"] = "Ivan";
            var writer = new JsonWriter();
            JValue.WriteJson(data, writer);
            Assert.Equal("{\"name\":\"Ivan\",\"queue\":[7,null]}", writer.ToString());
        }
    }
}
