/*
 * Exercises the VectorAffine step inside flows built from the host types. Each test makes steps
 * with known reference, target and input values, runs every tool of the flow in order, and reads
 * the published outputs back by link name. The cases cover the three transform modes, point-list
 * input, linked fields read on each run, the shared settings form, saving and loading with
 * BinaryFormatter, and a step that is unused or in no flow. Parallel runs are switched off because
 * every step writes into the one UI_VectorAffine.Instance.
 */
using HalconDotNet;
using Kintai.VisionCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using VisionCore.Component;
using Xunit;
using ZenviNo;

// The steps all write into UI_VectorAffine.Instance.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>An earlier step of the flow that publishes the given outputs.</summary>
    class Source : ToolBase
    {
        /// <summary>
        /// Each entry is published under its key, so a later step links to it as "点源.key" when the
        /// source is named 点源.
        /// </summary>
        public Dictionary<string, object> Values = new Dictionary<string, object>();

        public override bool ExeModule()
        {
            foreach (var value in Values)
                AddOutPutParam(value.Key, "", value.Value);
            return true;
        }
    }

    public class VectorAffineTests
    {
        /// <summary>
        /// Reference (10,20) and target (15,25) give a move of (5,5) in point-to-point mode, so
        /// input (100,100) ends at (105,105).
        /// </summary>
        static VectorAffine Step(string name = "仿射变换1")
        {
            var step = new VectorAffine { ModuleParam = { ModuleName = name } };
            step.pointx = 10; step.pointy = 20; step.pointtx = 15; step.pointty = 25;
            step.intputpointx = 100; step.intputpointy = 100;
            return step;
        }

        static Cthread Flow(params ToolBase[] tools)
        {
            var flow = new Cthread();
            foreach (var tool in tools)
                flow.Add(tool);
            return flow;
        }

        /// <summary>
        /// Runs the tools in list order, as a flow would, and fails the test at the first tool
        /// returning false.
        /// </summary>
        static void Run(Cthread flow)
        {
            foreach (var tool in flow.ToolList)
                Assert.True(tool.ExeModule());
        }

        /// <summary>
        /// Reads outputs of the step named 仿射变换1 only.
        /// </summary>
        static double Output(Cthread flow, string name)
        {
            return (double)flow.GeOutPutParamByName("仿射变换1." + name, DataType.double_y);
        }

        static XYU Point(double x, double y, double u)
        {
            return new XYU { Point = { X = x, Y = y }, U = u };
        }

        /// <summary>
        /// Swaps both console streams so UI_Out messages and logged errors can be checked, and
        /// restores them even if the action throws.
        /// </summary>
        static string Captured(Action action)
        {
            TextWriter output = Console.Out, error = Console.Error;
            var captured = new StringWriter();
            Console.SetOut(captured);
            Console.SetError(captured);
            try { action(); }
            finally { Console.SetOut(output); Console.SetError(error); }
            return captured.ToString();
        }

        /// <summary>What the user types: Mono marks the box Modified before TextChanged.</summary>
        static void Type(LinkControl control, string text)
        {
            // Modified is set before Text so the form's handler, which ignores unmodified text,
            // takes the change for a user edit.
            control.Modified = true;
            control.Text = text;
        }

        [Fact]
        public void PointToPoint_MovesTheInputPoint_AndPublishesIt()
        {
            var step = Step();
            step.pointangle = 0.3; step.pointtangle = 1;   // not used in this mode
            var flow = Flow(step);
            Run(flow);
            Assert.Equal(105, Output(flow, "输出Row"), 9);
            Assert.Equal(105, Output(flow, "输出Col"), 9);
            Assert.IsType<HHomMat2D>(flow.GeOutPutParamByName("仿射变换1.仿射变换矩阵", DataType.computed_data));
            Assert.Empty((List<XYU>)flow.GeOutPutParamByName("仿射变换1.点位置集合", DataType.List));
            var result = Assert.Single(flow.ResultsDic["仿射变换1"]);
            Assert.Equal(105, result.Q_ROW, 9);
            Assert.Equal(105, result.Q_COL, 9);
            // The step also writes its row into the shared form, with four decimals.
            Assert.Equal("105.0000", UI_VectorAffine.Instance.cTextBox1.TextStr);
        }

        [Fact]
        public void PointAngleToPointAngle_RotatesAboutTheReference_ThenMovesOntoTheTarget()
        {
            var step = Step();
            step.VetorAffrinetype = VetorAffrinetype.PointAtoPointA;
            // The turn is π/2 about the reference (10,20). Input (20,20) lies (10,0) from it,
            // turns to (0,10), and lands at target (15,25) + (0,10) = (15,35).
            step.pointangle = 0.25; step.pointtangle = 0.25 + Math.PI / 2;
            step.intputpointx = 20; step.intputpointy = 20;
            var flow = Flow(step);
            Run(flow);
            Assert.Equal(15, Output(flow, "输出Row"), 9);
            Assert.Equal(35, Output(flow, "输出Col"), 9);
        }

        [Fact]
        public void CenterPoint_UsesTheMatrixOfThePreviousRun()
        {
            var step = Step();
            var flow = Flow(step);
            // The first run, in point-to-point mode, builds a move of (5,5).
            Run(flow);
            step.VetorAffrinetype = VetorAffrinetype.CenterPoint;
            // A new matrix would change with this target; the expected (1,2) + (5,5) = (6,7) shows
            // this mode reuses the previous run's matrix.
            step.pointtx = 1000;
            step.intputpointx = 1; step.intputpointy = 2;
            Run(flow);
            Assert.Equal(6, Output(flow, "输出Row"), 9);
            Assert.Equal(7, Output(flow, "输出Col"), 9);
        }

        [Fact]
        public void PointList_MovesEveryLinkedPoint_AndALinkedSinglePointOnItsOwn()
        {
            var source = new Source { ModuleParam = { ModuleName = "点源" } };
            // With the (5,5) move these become (6,7) and (8,9) with their angles unchanged, and
            // 输出Col then holds 9 from the last point.
            source.Values["点集合"] = new List<XYU> { Point(1, 2, 0.5), Point(3, 4, 1.5) };
            source.Values["点"] = Point(7, 8, 2);
            var step = Step();
            step.tranType = TranType.listpoint;
            step.Linkstring9 = "点源.点集合";
            var flow = Flow(source, step);
            Run(flow);
            var moved = (List<XYU>)flow.GeOutPutParamByName("仿射变换1.点位置集合", DataType.List);
            Assert.Equal(new[] { 6.0, 7, 0.5, 8, 9, 1.5 }, moved.SelectMany(p => new[] { p.Point.X, p.Point.Y, p.U }));
            Assert.Equal(new[] { 0.5, 1.5 }, flow.ResultsDic["仿射变换1"].Select(r => r.Q_Angle));
            Assert.Equal(9, Output(flow, "输出Col"), 9);

            // The link now names the single point (7,8), which becomes (12,13).
            step.Linkstring9 = "点源.点";
            Run(flow);
            // After two more runs the list fetched after the first run holds only that point, so
            // the published list is refilled rather than appended to, and the source's own list
            // keeps its two points.
            Run(flow);
            Assert.Equal(new[] { 12.0 }, moved.Select(p => p.Point.X));
            Assert.Equal(2, ((List<XYU>)source.Values["点集合"]).Count);
        }

        [Fact]
        public void Links_AreReadOnEachRun_AndAnOutputThatIsNoDoubleStopsTheReadAndFailsTheRun()
        {
            var source = new Source { ModuleParam = { ModuleName = "点源" } };
            // v0 to v7 fill the eight linked fields in order: reference 10,20,0, target 15,25,0,
            // input 100,100.
            double[] values = { 10, 20, 0, 15, 25, 0, 100, 100 };
            for (int i = 0; i < values.Length; i++)
                source.Values["v" + i] = values[i];
            var step = new VectorAffine { ModuleParam = { ModuleName = "仿射变换1" } };
            step.Linkstring1 = "点源.v0"; step.Linkstring2 = "点源.v1"; step.Linkstring3 = "点源.v2"; step.Linkstring4 = "点源.v3";
            step.Linkstring5 = "点源.v4"; step.Linkstring6 = "点源.v5"; step.Linkstring7 = "点源.v6"; step.Linkstring8 = "点源.v7";
            var flow = Flow(source, step);
            Run(flow);
            Assert.Equal(105, Output(flow, "输出Row"), 9);
            source.Values["v6"] = 200.0;
            source.Values["v7"] = 300.0;
            Run(flow);
            Assert.Equal(205, Output(flow, "输出Row"), 9);
            Assert.Equal(305, Output(flow, "输出Col"), 9);

            source.Values["v1"] = 21.0;
            // v3 is a string, so reading stops there: pointy already took 21, while pointtx,
            // pointty and intputpointx keep 15, 25 and 200 from the last run.
            source.Values["v3"] = "15";
            source.Values["v4"] = 99.0;
            bool result = true;
            // && keeps the step from running if the source fails; "[Red]" is how UI_Out writes a
            // red message to the console.
            Assert.Contains("[Red] 获取对象失败", Captured(() => result = source.ExeModule() && step.ExeModule()));
            Assert.False(result);
            Assert.Equal(21, step.pointy);
            Assert.Equal(15, step.pointtx);
            Assert.Equal(25, step.pointty);
            Assert.Equal(200, step.intputpointx);
        }

        [Fact]
        public void Form_EntriesReachTheBoundStep_OtherStepsRunsDoNot_AndLoadFromRestoresThem()
        {
            var step = Step();
            var other = Step("仿射变换2");
            other.pointx = 77;
            var flow = Flow(step, other);
            var form = UI_VectorAffine.Instance;
            form.Show();
            try
            {
                form.Bind(step);
                Type(form.linkControls2, "12.5");
                Type(form.linkControls3, "点源.Col");
                form.cComboBox1.SelectedIndex = 1;
                form.cRadioBox2.Checked = true;
                Assert.True(form.panel7.Visible);
                Type(form.linkControls10, "点源.点集合");
                Assert.Equal(12.5, step.pointx);
                Assert.Equal("点源.Col", step.Linkstring2);
                Assert.Equal(EControlType.引用, form.linkControls3.ControlType);
                Assert.Equal(VetorAffrinetype.PointAtoPointA, step.VetorAffrinetype);
                Assert.Equal(TranType.listpoint, step.tranType);
                Assert.Equal("点源.点集合", step.Linkstring9);

                // A number typed over a link drops the link; the link is put back directly
                // afterwards for the checks below.
                Type(form.linkControls3, "20");
                Assert.Null(step.Linkstring2);
                Assert.Equal(20, step.pointy);
                step.Linkstring2 = "点源.Col";

                // The other step writes its pointx 77 into the shared form, but that write is not
                // marked Modified, so the bound step keeps 12.5 and its link.
                Captured(() => other.ExeModule());
                Assert.Equal("77", form.linkControls2.Text);
                Assert.Equal(12.5, step.pointx);
                Assert.Equal("点源.Col", step.Linkstring2);

                // Binding a step in single-point mode hides the panel, so the checks after
                // rebinding show LoadFrom restoring the list choice.
                form.Bind(other);
                Assert.False(form.panel7.Visible);
                form.Bind(step);
                Assert.Equal("12.5", form.linkControls2.Text);
                Assert.Equal("点源.Col", form.linkControls3.Text);
                Assert.Equal(EControlType.引用, form.linkControls3.ControlType);
                Assert.Equal(1, form.cComboBox1.SelectedIndex);
                Assert.True(form.cRadioBox2.Checked);
                Assert.True(form.panel7.Visible);
                Assert.Equal("点源.点集合", form.linkControls10.Text);
            }
            finally
            {
                form.Hide();
            }
        }

        [Fact]
        public void SavedStep_LoadedAndPutBackIntoAFlow_GivesTheSameOutputs()
        {
            var step = Step();
            step.VetorAffrinetype = VetorAffrinetype.PointAtoPointA;
            step.pointtangle = 1;
            var flow = Flow(step);
            Run(flow);
            var stream = new MemoryStream();
            // The flow reference is not serialized, so the loaded step runs only after being added
            // to a new flow.
            new BinaryFormatter().Serialize(stream, step);
            stream.Position = 0;
            var loaded = (VectorAffine)new BinaryFormatter().Deserialize(stream);
            var loadedFlow = Flow(loaded);
            Run(loadedFlow);
            Assert.Equal(Output(flow, "输出Row"), Output(loadedFlow, "输出Row"), 9);
            Assert.Equal(Output(flow, "输出Col"), Output(loadedFlow, "输出Col"), 9);
            Assert.Single(loadedFlow.ResultsDic["仿射变换1"]);
        }

        [Fact]
        public void AStepNotInUse_PublishesNothing_AndAStepInNoFlow_LogsItsErrorAndFails()
        {
            var unused = Step();
            // A step with IsUse false returns true without writing anything, so the flow's
            // ResultsDic stays null.
            unused.ModuleParam.IsUse = false;
            var flow = Flow(unused);
            Assert.True(unused.ExeModule());
            Assert.Null(flow.ResultsDic);

            bool result = true;
            // A step never added to a flow has no flow to publish into; the test expects the
            // exception to be logged and ExeModule to return false rather than throw.
            Assert.Contains("NullReferenceException", Captured(() => result = Step().ExeModule()));
            Assert.False(result);
        }
    }
}
