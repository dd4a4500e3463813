// Stand-in for the MSScriptControl COM component (msscript.ocx), which needs Windows.
// It keeps the code added to it; running a script is not supported here.
using System;
using System.Text;

namespace MSScriptControl
{
    public class ScriptControl
    {
        private readonly StringBuilder code = new StringBuilder();

        public string Language { get; set; }

        public bool AllowUI { get; set; }

        public string Code
        {
            get { return code.ToString(); }
        }

        public void AddCode(string text)
        {
            code.AppendLine(text);
        }

        public object Run(string procedureName, ref object[] parameters)
        {
            throw new NotSupportedException("Le langage " + Language + " demande le contrôle de script de Windows (" + procedureName + ").");
        }
    }
}
