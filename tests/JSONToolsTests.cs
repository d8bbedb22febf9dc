using System;
using System.Collections.Generic;
using Umbrella.UniPlug;
using Xunit;

public class JSONToolsTests
{
    const string Document = "{ \"level\":1, \"gameObjects\":{ \"coins\":{ \"x\":3, \"y\":-2, \"id\":12 }, \"player\":{ \"x\":0, \"y\":0 } }," +
        " \"versions\":[ \"first\", \"second\" ], \"items\":[ { \"name\":\"sword\", \"price\":2.5 }, [ 7, 8 ] ], \"none\":null }";

    static Dictionary<string, object> Parse(string json)
    {
        Dictionary<string, object> data = null;
        JSONTools.ParseJSONObject(json, (d) => data = d, (error) => Assert.Fail(error));
        return data;
    }

    static string ObjectError(string json)
    {
        string error = null;
        JSONTools.ParseJSONObject(json, (d) => Assert.Fail("valid"), (e) => error = e);
        return error;
    }

    static string ListError(string json)
    {
        string error = null;
        JSONTools.ParseJSONList(json, (d) => Assert.Fail("valid"), (e) => error = e);
        return error;
    }

    [Fact]
    public void GetWalksObjectsAndArrays()
    {
        var data = Parse(Document);
        Assert.Equal(1, JSONTools.Get<int>(data, "level"));
        Assert.Equal("sword", JSONTools.Get<string>(data, "items/0/name"));
        Assert.Equal(2.5f, JSONTools.Get<float>(data, "items/0/price"));
        Assert.Equal(8L, JSONTools.Get<long>(data, "items/1/1"));
        Assert.Equal(7, JSONTools.Get(data, "missing", 7));
        Assert.Equal(-1, JSONTools.Get(data, "versions/2", -1));
        Assert.Equal(-1, JSONTools.Get(data, "versions/first", -1));
        Assert.Equal(4, JSONTools.Get(data, "none", 4));

        Assert.Equal(3L, JSONTools.Get(data, "gameObjects/coins/x"));
        Assert.Equal("second", JSONTools.Get(data, "versions/1"));
        Assert.Null(JSONTools.Get(data, "gameObjects/enemy"));
        Assert.Null(JSONTools.Get(data, "items/-1"));
    }

    [Fact]
    public void CountGivesSizeOfObjectsAndArrays()
    {
        var data = Parse(Document);
        Assert.Equal(2, JSONTools.Count(data, "versions"));
        Assert.Equal(2, JSONTools.Count(data, "gameObjects"));
        Assert.Equal(3, JSONTools.Count(data, "gameObjects/coins"));
        Assert.Equal(2, JSONTools.Count(data, "items/1"));
        Assert.Equal(0, JSONTools.Count(data, "level"));
        Assert.Equal(0, JSONTools.Count(data, "items/5"));
    }

    [Fact]
    public void CastConvertsNumbersAndStrings()
    {
        Assert.Equal(1, JSONTools.Cast<int>(1L));
        Assert.Equal(20000f, JSONTools.Cast<float>("20000"));
        Assert.Equal(2.5m, JSONTools.Cast<decimal>(2.5));
        Assert.Equal("5", JSONTools.Cast<string>(5L));
        Assert.Throws<InvalidCastException>(() => JSONTools.Cast<bool>("true"));

        Assert.Equal(new List<double> { 1, 2.5 }, JSONTools.CastList<double>(new List<object> { 1L, 2.5 }));
        Assert.Null(JSONTools.CastList<int>(null));
        Assert.Equal(new List<string> { "a", null }, JSONTools.CastList<string>(new List<object> { "a", null }));
        Assert.Equal(new Dictionary<string, string> { { "a", "1" } }, JSONTools.CastDict<string>(new Dictionary<string, object> { { "a", 1L } }));
    }

    [Fact]
    public void ParseJSONObjectReportsFailures()
    {
        Assert.Equal("no_money", ObjectError("{\"result\":\"failed\",\"error\":\"no_money\"}"));
        Assert.Equal("invalid_json", ObjectError("{\"result\":\"failed\"}"));
        Assert.Equal("invalid_object", ObjectError("[1, 2]"));
        Assert.Equal("invalid_json", ObjectError("{\"level\":"));
    }

    [Fact]
    public void ParseJSONListReportsFailures()
    {
        List<object> list = null;
        JSONTools.ParseJSONList("[1, \"a\", null]", (l) => list = l, (e) => Assert.Fail(e));
        Assert.Equal(new List<object> { 1L, "a", null }, list);
        Assert.Equal("invalid_list", ListError("{\"a\":1}"));
        Assert.Equal("invalid_list", ListError(null));
        Assert.Equal("invalid_json", ListError("[1,"));
    }
}
