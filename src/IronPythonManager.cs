/*
 * Runs script text with IronPython, giving the script a DevDataHost under the name host. The
 * engine is created once and reused. Each run gets a new scope, so variables from one run do not
 * carry over to the next.
 */
using IronPython.Modules;
using Microsoft.Scripting.Hosting;
using System;
using System.Windows.Forms;

namespace RalbeNia
{
    //模拟python脚本功能
    public class IronPythonManager
    {
        /// <summary>
        /// It is created lazily on the first call and kept for the life of the process.
        /// </summary>
        private static ScriptEngine engine;
        public static ScriptEngine CreateScriptEngine()
        {
           // 初始化engine
            if (engine == null)
            {
                engine = IronPython.Hosting.Python.CreateEngine();
             
            }

            return engine;
        }

        public static object ScriptExec(DevDataHost runtimeHost, string scrpitTxt)
        {
            try
            {
                ScriptEngine engine = CreateScriptEngine();
                ScriptScope scope = engine.CreateScope();
                ScriptSource source = engine.CreateScriptSourceFromString(scrpitTxt);

                scope.SetVariable("host", runtimeHost); 
              
                // Any compile or runtime error lands in the catch block. There a message box is
                // shown and null is returned, so a null result does not tell failure apart from a
                // script that produced no value.
                object result = source.Execute<object>(scope);
                return result;
            }
            catch (Exception ex)
            {

                MessageBox.Show("py err." + ex.Message);
                return null;

            }

           
        }


    
       
    }


}
