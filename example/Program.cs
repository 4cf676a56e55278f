// Example: does the host's part for the plug-in. It makes a flow of a point source and a
// VectorAffine step, opens the step's settings form, runs the flow on each OK and saves the step.
using Kintai.VisionCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using ZenviNo;

namespace Example
{
    /// <summary>
    /// Stands in for the host's upstream tools, such as a matcher: publishes the given points.
    /// </summary>
    class PointSource : ToolBase
    {
        /// <summary>
        /// ExeModule reads Points[0], so a point must be added before the flow runs.
        /// </summary>
        public List<XYU> Points = new List<XYU>();

        public override bool ExeModule()
        {
            // Publishes a copy, so later changes to Points leave the published list alone; the
            // single point, Row, Col and Angle all come from the first point.
            AddOutPutParam("点集合", DataType.List.ToString(), new List<XYU>(Points));
            AddOutPutParam("点", DataType.List.ToString(), Points[0]);
            AddOutPutParam("Row", DataType.double_y.ToString(), Points[0].Point.X);
            AddOutPutParam("Col", DataType.double_y.ToString(), Points[0].Point.Y);
            AddOutPutParam("Angle", DataType.double_y.ToString(), Points[0].U);
            return true;
        }
    }

    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var source = new PointSource { ModuleParam = { ModuleName = "点源" } };
            // Each argument is "row,col,angle"; the invariant culture makes "." the decimal point
            // on any locale. With no arguments two default points are used.
            foreach (string arg in args.Length > 0 ? args : new[] { "100,100,0.5", "200,50,1" })
            {
                double[] v = arg.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                source.Points.Add(new XYU { Point = { X = v[0], Y = v[1] }, U = v[2] });
            }
            AttributeCollection attributes = TypeDescriptor.GetAttributes(typeof(VectorAffine));
            string displayName = ((DisplayNameAttribute)attributes[typeof(DisplayNameAttribute)]).DisplayName;
            Console.WriteLine(((CategoryAttribute)attributes[typeof(CategoryAttribute)]).Category + " / " + displayName);

            string scheme = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scheme.dat");
            VectorAffine step;
            // A step saved by an earlier OK is loaded from beside the executable; its flow
            // reference is not serialized and is set again by flow.Add below.
            if (File.Exists(scheme))
            {
                using (FileStream file = File.OpenRead(scheme))
                    step = (VectorAffine)new BinaryFormatter().Deserialize(file);
            }
            else
            {
                step = new VectorAffine();
                // The name prefixes every output of the step, as in name + ".输出Row".
                step.ModuleParam.ModuleName = displayName + "1";
            }
            // The source comes first, so its outputs exist when the step reads its links.
            var flow = new Cthread();
            flow.Add(source);
            flow.Add(step);

            // The shared instance is used since the step writes its results into that same form
            // when it runs.
            UI_VectorAffine form = UI_VectorAffine.Instance;
            form.Bind(step);
            while (form.ShowDialog() == DialogResult.OK)
            {
                string name = step.ModuleParam.ModuleName;
                // All stops at the first tool returning false, and then nothing is printed; the
                // step is still saved.
                if (flow.ToolList.All(tool => tool.ExeModule()))
                {
                    Console.WriteLine("输出Row: " + flow.GeOutPutParamByName(name + ".输出Row", DataType.double_y));
                    Console.WriteLine("输出Col: " + flow.GeOutPutParamByName(name + ".输出Col", DataType.double_y));
                    var points = (List<XYU>)flow.GeOutPutParamByName(name + ".点位置集合", DataType.List);
                    Console.WriteLine("点位置集合: " + string.Join(" ", points.Select(p => p.Point.X + "," + p.Point.Y + "," + p.U)));
                }
                using (FileStream file = File.Create(scheme))
                    new BinaryFormatter().Serialize(file, step);
            }
        }
    }
}
