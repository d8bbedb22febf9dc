/*
 * Helpers for reading MiniJSON output, which arrives as nested Dictionary<string, object> and
 * List<object> values. Get, its generic form and Count walk a slash-separated path. A segment is a
 * key while the current node is a dictionary and a numeric index while it is a list. The walk
 * stops with a default, null or 0 as soon as a step cannot be taken. Cast converts a leaf to the
 * requested type, and CastList and CastDict apply it to every element. ParseJSONObject and
 * ParseJSONList deserialize a string and pass the result to a success or failure callback.
 */
using System;
using System.Collections.Generic;

namespace Umbrella.UniPlug
{
    public class JSONTools
    {
        /// <summary>
        /// Cast an object into another if legal
        /// <example>
        /// int d = JSONTools.Cast&lt;int&gt;(1); <br />
        /// float f = JSONTools.Cast&lt;float&gt;("20000"); <br />
        /// </example>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="o"></param>
        /// <returns></returns>
        public static T Cast<T>(object o)
        {
            // Values whose runtime type is exactly T are cast directly. Other values are converted
            // first when T is int, float, double, decimal or string. Any other T gets a plain
            // cast, which throws InvalidCastException when the boxed type differs, such as a boxed
            // int requested as long. A null input gives default(T): 0 for numbers, null for
            // strings and classes.
            if (o == null)
                return default(T);
            if (o.GetType() == typeof(T))
            {
                return (T)o;
            }
            else
            {
                if (typeof(T) == typeof(Int32))
                {
                    // MiniJSON yields whole numbers as long, so an int read normally takes this
                    // branch. Convert.ToInt32 rounds doubles to the nearest even integer (2.5
                    // becomes 2, 3.5 becomes 4) and throws FormatException on non-numeric strings.
                    o = Convert.ToInt32(o);
                }
                if (typeof(T) == typeof(float))
                {
                    // Strings are parsed with the current culture, so the decimal separator
                    // depends on the device locale.
                    o = Convert.ToSingle(o);
                }
                if (typeof(T) == typeof(double))
                {
                    o = Convert.ToDouble(o);
                }
                if (typeof(T) == typeof(decimal))
                {
                    o = Convert.ToDecimal(o);
                }
                if (typeof(T) == typeof(string))
                {
                    // ToString on a double also uses the current culture, so 1.5 can come back as
                    // "1,5".
                    o = o.ToString();
                }
            }
            // For the converted types this unboxes a value of exactly T.
            return (T)o;
        }

        /// <summary>
        /// Uses a URI like path to a JSON object contained inside the passed dictionary. This is done without exceptions where arrays are the last item in the URI path, but are objects further down. Example :  "keyValue/keyArray/index". If the end of the URI is an array, casting will cause an exception that should be caught.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dict"></param>
        /// <param name="path">Must end with a dictionary value</param>
        /// <param name="def"></param>
        /// <returns></returns>
        public static T Get<T>(Dictionary<string, object> dict, string path, T def = default(T))
        {
            // Example: with {"a":[{"b":5}]}, the path "a/0/b" moves into the list under "a", then
            // into element 0, then returns 5 cast to T. Split keeps empty segments, so a doubled
            // or trailing slash yields a segment that must exist as a key or the lookup fails.
            string[] keys = path.Split('/');
            // Exactly one of svdict and svlist is non-null during the walk, and that one decides
            // whether the next segment is a key or an index.
            Dictionary<string, object> svdict = dict;
            List<object> svlist = null;
            for (int i = 0; i < keys.Length; i++)
            {
                if (svdict != null)
                {
                    if (svdict.ContainsKey(keys[i]))
                    {
                        if (i == keys.Length - 1)
                        {
                            var t = svdict[keys[i]];
                            // A key that is present but holds null gives def, the same as a
                            // missing key.
                            return t == null ? def : Cast<T>(t);
                        }
                        else
                        {
                            // A scalar before the last segment ends the walk with def, because
                            // there is nothing to descend into.
                            if (svdict[keys[i]] is Dictionary<string, object>)
                            {
                                svdict = (Dictionary<string, object>)(svdict[keys[i]]);
                                svlist = null;
                            }
                            else if (svdict[keys[i]] is List<object>)
                            {
                                svlist = (List<object>)(svdict[keys[i]]);
                                svdict = null;
                            }
                            else { return def; }
                        }
                    }
                    else
                    {
                        return def;
                    }
                    
                }
                else if (svlist != null)
                {
                    int index = 0;
                    // Under a list the segment must parse as an int within range. "x", -1, or an
                    // index equal to Count all give def.
                    if (Int32.TryParse(keys[i], out index))
                    {
                        if (index >= 0 && index < svlist.Count)
                        {
                            if (i == keys.Length - 1)
                            {
                                var t = svlist[index];
                                return t == null ? def : Cast<T>(t);
                            }
                            else
                            {
                                if (svlist[index] is Dictionary<string, object>)
                                {
                                    svdict = (Dictionary<string, object>)(svlist[index]);
                                    svlist = null;
                                }
                                else if (svlist[index] is List<object>)
                                {
                                    svlist = (List<object>)(svlist[index]);
                                    svdict = null;
                                }
                                else { return def; }
                            }
                        }
                        else { return def; }
                    }
                    else { return def; }
                }
                else
                {
                    return def;
                }
            }
            return def;
        }

        /// <summary>
        /// The same walk as Get&lt;T&gt;, but it returns the raw node, which may itself be a
        /// dictionary or list. A stored null and a missing path both give null, so callers cannot
        /// tell them apart.
        /// </summary>
        public static object Get(Dictionary<string, object> dict, string path)
        {
            string[] keys = path.Split('/');
            Dictionary<string, object> svdict = dict;
            List<object> svlist = null;
            for (int i = 0; i < keys.Length; i++)
            {
                if (svdict != null)
                {
                    if (svdict.ContainsKey(keys[i]))
                    {
                        if (i == keys.Length - 1)
                        {
                            return svdict[keys[i]];
                        }
                        else
                        {
                            if (svdict[keys[i]] is Dictionary<string, object>)
                            {
                                svdict = (Dictionary<string, object>)(svdict[keys[i]]);
                                svlist = null;
                            }
                            else if (svdict[keys[i]] is List<object>)
                            {
                                svlist = (List<object>)(svdict[keys[i]]);
                                svdict = null;
                            }
                            else { return null; }
                        }
                    }
                    else { return null; }
                }
                else if (svlist != null)
                {
                    int index = 0;
                    if (Int32.TryParse(keys[i], out index))
                    {
                        if (index >= 0 && index < svlist.Count)
                        {
                            if (i == keys.Length - 1)
                            {
                                return svlist[index];
                            }
                            else
                            {
                                if (svlist[index] is Dictionary<string, object>)
                                {
                                    svdict = (Dictionary<string, object>)(svlist[index]);
                                    svlist = null;
                                }
                                else if (svlist[index] is List<object>)
                                {
                                    svlist = (List<object>)(svlist[index]);
                                    svdict = null;
                                }
                                else { return null; }
                            }
                        }
                        else { return null; }
                    }
                    else { return null; }
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Count occurances of a key pointed to dictionaries or list are counted, where a value pointed to counts 0
        /// <example>
        /// JSON : { "level":1, "gameObjects":{ "coins":{ "x":3, "y" -2, "id":12 }, "player":{ "x":0, "y":0 } }, "versions":[ "first", "second" ] }
        /// <br />count("versions") is 2
        /// <br />count("gameObjects") is 2
        /// <br />count("gameObjects/coins") is 3
        /// <br />count("gameObjects/player") is 2
        /// <br />count("level") is 0
        /// </example>
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static int Count(Dictionary<string, object> dict, string path)
        {
            // The same walk, but at the last segment only containers are counted. A scalar there
            // matches neither type test, so the loop ends at the final return 0; "level" and
            // "versions/0" both count 0.
            string[] keys = path.Split('/');
            Dictionary<string, object> svdict = dict;
            List<object> svlist = null;
            for(int i = 0; i < keys.Length; i++)
            {
                if (svdict != null)
                {
                    if (svdict.ContainsKey(keys[i]))
                    {
                        if (i == keys.Length - 1)
                        {
                            if (svdict[keys[i]] is Dictionary<string, object>)
                            {
                                return ((Dictionary<string, object>)svdict[keys[i]]).Count;
                            }
                            else if (svdict[keys[i]] is List<object>)
                            {
                                return ((List<object>)svdict[keys[i]]).Count;
                            }
                        }
                        else
                        {
                            if (svdict[keys[i]] is Dictionary<string, object>)
                            {
                                svdict = (Dictionary<string, object>)(svdict[keys[i]]);
                                svlist = null;
                            }
                            else if (svdict[keys[i]] is List<object>)
                            {
                                svlist = (List<object>)(svdict[keys[i]]);
                                svdict = null;
                            }
                            else { return 0; }
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else if (svlist != null)
                {
                    int index = 0;
                    // A non-numeric segment under a list gives 0 rather than an exception.
                    if (Int32.TryParse(keys[i], out index))
                    {
                        if (index >= 0 && index < svlist.Count)
                        {
                            if (i == keys.Length - 1)
                            {
                                if (svlist[index] is Dictionary<string, object>)
                                {
                                    return ((Dictionary<string, object>)svlist[index]).Count;
                                }
                                else if (svlist[index] is List<object>)
                                {
                                    return ((List<object>)svlist[index]).Count;
                                }
                            }
                            else
                            {
                                if (svlist[index] is Dictionary<string, object>)
                                {
                                    svdict = (Dictionary<string, object>)(svlist[index]);
                                    svlist = null;
                                }
                                else if (svlist[index] is List<object>)
                                {
                                    svlist = (List<object>)(svlist[index]);
                                    svdict = null;
                                }
                                else { return 0; }
                            }
                        }
                        else { return 0; }
                    }
                    else { return 0; }
                }
                else
                {
                    return 0;
                }
            }
            // Reached when the last segment holds a scalar or null.
            return 0;
        }

        /// <summary>
        /// Attempts to parse JSON into a dictionary, checks for error codes of "failed" if detected returns the callback value.
        /// </summary>
        /// <param name="input">JSON string</param>
        /// <param name="valid">Valid function recieves Dictionary&lt;string, object&gt;</param>
        /// <param name="failed">Failed function recieves string, with the most common error code</param>
        public static void ParseJSONObject(string input, System.Action<Dictionary<string, object>> valid, System.Action<string> failed)
        {
            // Results are reported only through the callbacks. valid is called after the try
            // block, so an exception thrown inside valid reaches the caller instead of being
            // reported as invalid_json.
            Dictionary<string, object> data = null;
            try
            {

                object o = MiniJSON.Json.Deserialize(input);
                if (o is Dictionary<string, object>)
                {
                    Dictionary<string, object> d = (Dictionary<string, object>)o;
                    // A top-level "result" equal to "failed" goes to failed with the "error" text,
                    // even though the rest parsed. A null "result" or a missing "error" throws
                    // here and ends up in the catch as invalid_json.
                    if (d.ContainsKey("result") && d["result"].ToString() == "failed")
                    {
                        if (failed != null)
                            failed(d["error"].ToString()); // "error" could be missing or not contain a string
                        return;
                    }
                    data = d;
                }
                else
                {
                    // Valid JSON that is not an object, such as an array or a number, reports
                    // invalid_object, and valid is not called.
                    if (failed != null)
                        failed("invalid_object");
                }
            }
            catch (Exception e)
            {
                // e is never null inside a catch, so this only checks that a failure callback was
                // given.
                if (failed != null && e != null)
                    failed("invalid_json");
            }
            // data stays null on every failure path, so valid runs only for a parsed object that
            // was not flagged as failed.
            if (data != null)
                valid(data);
        }

        /// <summary>
        /// Attempts to parse JSON into a list, no error checking is performed.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="valid"></param>
        /// <param name="failed"></param>
        public static void ParseJSONList(string input, System.Action<List<object>> valid, System.Action<string> failed)
        {
            // The same flow as ParseJSONObject without the result/failed check. A list goes to
            // valid, any other value reports invalid_list, and a parse exception reports
            // invalid_json.
            List<object> data = null;
            try
            {

                object o = MiniJSON.Json.Deserialize(input);
                if (o is List<object>)
                {
                    data = ((List<object>)o);
                }
                else
                {
                    if (failed != null)
                        failed("invalid_list");
                }
            }
            catch (Exception e)
            {
                if (failed != null && e != null)
                    failed("invalid_json");
            }
            if (data != null)
                valid(data);
        }

        /// <summary>
        /// A null source gives null, not an empty list; a null element gives default(T).
        /// </summary>
        public static List<T> CastList<T>(List<object> source)
        {
            if (source == null)
                return null;
            List<T> result = new List<T>();
            for (int i = 0; i < source.Count; i++)
            {
                // Each element goes through Cast, so one element that cannot be converted throws
                // and no list is returned. Otherwise order and count match the source.
                result.Add(Cast<T>(source[i]));
            }
            return result;
        }

        /// <summary>
        /// Keys are copied unchanged and each value goes through Cast. A null source gives null,
        /// and one failing value throws before any dictionary is returned.
        /// </summary>
        public static Dictionary<string, T> CastDict<T>(Dictionary<string, object> source)
        {
            if (source == null)
                return null;
            Dictionary<string, T> result = new Dictionary<string, T>();
            foreach(var pair in source)
            {
                result.Add(pair.Key, Cast<T>(pair.Value));
            }
            return result;
        }
    }
}
