// Plain stand-in for the host program's core (Kintai.VisionCore), which can't be had here: only
// the members that the plug-in calls, and what its example and tests need to put steps in a flow.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Kintai.VisionCore
{
    public enum DataType
    {
        computed_data,
        double_y,
        List,
    }

    [Serializable]
    public class ModuleParam
    {
        public bool IsUse = true;
        public string ModuleName;
    }

    /// <summary>A tool step of a flow.</summary>
    [Serializable]
    public abstract class ToolBase
    {
        public ModuleParam ModuleParam = new ModuleParam();
        // Set again when a loaded step is put back into a flow.
        [NonSerialized]
        internal Cthread cthread;

        public abstract bool ExeModule();

        /// <summary>The flow the step was put in.</summary>
        public Cthread GetJoeName()
        {
            return cthread;
        }

        /// <summary>Publishes an output that later steps of the flow read as "ModuleName.name".</summary>
        public void AddOutPutParam(string name, string type, object value)
        {
            cthread.OutPuts[ModuleParam.ModuleName + "." + name] = value;
        }
    }

    /// <summary>A flow of steps.</summary>
    public class Cthread
    {
        public List<ToolBase> ToolList = new List<ToolBase>();
        public Dictionary<string, List<CommonResult>> ResultsDic { get; set; }
        internal Dictionary<string, object> OutPuts = new Dictionary<string, object>();

        public void Add(ToolBase tool)
        {
            ToolList.Add(tool);
            tool.cthread = this;
        }

        /// <summary>The value a step of this flow published under the link name "ModuleName.output".</summary>
        public object GeOutPutParamByName(string name, DataType type)
        {
            return OutPuts[name];
        }
    }

    [Serializable]
    public struct CommonResult
    {
        public double Q_ROW;
        public double Q_COL;
        public double Q_Angle;
    }

    [Serializable]
    public struct PointXY
    {
        public double X;
        public double Y;
    }

    [Serializable]
    public struct XYU
    {
        public PointXY Point;
        public double U;
    }

    /// <summary>The host's output window: writes to the console.</summary>
    public class UI_Out
    {
        public static UI_Out M_instance = new UI_Out();

        public void Output(string message, Color color)
        {
            Console.WriteLine("[" + color.Name + "] " + message);
        }
    }

    /// <summary>The host's error log: writes to stderr.</summary>
    public static class Log
    {
        public static void SaveError(Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
    }
}
