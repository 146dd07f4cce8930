// Stand-in for the maker's Lua engine (ZENSANIA.LuaScript), handing on to MoonSharp.
using System;
using System.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace ZENSANIA.LuaScript
{
    public interface ILuaEngine : IDisposable
    {
        void DoString(string script);

        /// <summary>Calls the script's global function; its results as object[].</summary>
        object Invoke(string name, object[] args);
    }

    public static class LuaFramework
    {
        public static ILuaEngine GetLuaEngine()
        {
            return new MoonSharpEngine();
        }
    }

    internal class MoonSharpEngine : ILuaEngine
    {
        private Script script = new Script();

        static MoonSharpEngine()
        {
            // Records handed to a script are readable there by their public properties.
            UserData.RegistrationPolicy = InteropRegistrationPolicy.Automatic;
        }

        public void DoString(string code)
        {
            script.DoString(code);
        }

        public object Invoke(string name, object[] args)
        {
            DynValue result = script.Call(script.Globals.Get(name), args);
            if (result.Type == DataType.Tuple)
                return result.Tuple.Select(v => v.ToObject()).ToArray();
            return new object[] { result.ToObject() };
        }

        public void Dispose()
        {
            script = null;
        }
    }
}
