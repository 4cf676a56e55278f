/*
 * Computes a 2D rigid transform with HALCON and applies it to one point or a list of points, as a
 * tool inside a vision flow. The transform maps a source point and angle onto a target point and
 * angle. GetData resolves each input either from a linked upstream output through the owning
 * Cthread or from the field's own value, which it mirrors into the UI_VectorAffine controls. It
 * then builds the matrix and transforms the single input point. ExeModule calls GetData, stores
 * per-point CommonResult entries in the thread's ResultsDic under the module name, and publishes
 * the matrix, the last output coordinates and the point list. LoadFrom pushes the saved links and
 * modes back into the UI.
 */
using HalconDotNet;
using Kintai.VisionCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace ZenviNo
{
    /// <summary>
    /// Serializable so that the link names, poses and modes are saved with the flow; the Cthread
    /// reference is excluded.
    /// </summary>
    [Serializable]
    [Category("定位引导")]
    [DisplayName("仿射变换")]
    public class VectorAffine : ToolBase   //仿射矩阵
    {
        #region  变量申明
        /// <summary>
        /// Names of the upstream outputs linked to each input, in order: source X, Y and angle,
        /// target X, Y and angle, input X and Y, and the point list. Null means the field's own
        /// value is used instead.
        /// </summary>
        internal string Linkstring1 = null;
        internal string Linkstring2 = null;
        internal string Linkstring3 = null;
        internal string Linkstring4 = null;
        internal string Linkstring5 = null;
        internal string Linkstring6 = null;
        internal string Linkstring7 = null;
        internal string Linkstring8 = null;
        internal string Linkstring9 = null;
        /// <summary>
        /// Not serialized, so it is null after loading, and GetData fetches it again through
        /// GetJoeName on first use.
        /// </summary>
        [NonSerialized]
        private Cthread unitCell;
        /// <summary>
        /// Hold the raw object last read for each link, before it is cast.
        /// </summary>
        private object sender1 = new object();
        private object sender2 = new object();
        private object sender3 = new object();
        private object sender4 = new object();
        private object sender5 = new object();
        private object sender6 = new object();
        private object sender7 = new object();
        private object sender8 = new object();
        private object sender9 = new object();
        private object sender10 = new object();
        /// <summary>
        /// Source pose that the matrix maps from.
        /// </summary>
        internal double pointx = 0;
        internal double pointy = 0;
        internal double pointangle = 0;
        /// <summary>
        /// Target pose that the source point and angle are mapped onto.
        /// </summary>
        internal double pointtx = 0;
        internal double pointty = 0;
        internal double pointtangle = 0;
        /// <summary>
        /// Single point transformed in Point mode.
        /// </summary>
        internal double intputpointx = 0;
        internal double intputpointy = 0;
        /// <summary>
        /// Last transformed coordinates, published as the row and column outputs.
        /// </summary>
        internal double outputpointx = 0;
        internal double outputpointy = 0;
        CommonResult commonResult = new CommonResult();
        private List<CommonResult> ResultsList = new List<CommonResult>();
        HalconDotNet.HImage hOutImage;
        /// <summary>
        /// Rebuilt by GetData in the two vector modes and kept between runs, so CenterPoint mode
        /// reuses whatever matrix the object already holds.
        /// </summary>
        private HalconDotNet.HHomMat2D HHomMat2D = new HalconDotNet.HHomMat2D();
        /// <summary>
        /// Points transformed in list mode; the U of each is copied unchanged to the output.
        /// </summary>
        internal List<XYU> L_result0 = new List<XYU>();
        internal XYU L_result1 = new XYU();
        /// <summary>
        /// Transformed points, cleared and refilled on each list-mode run and published as 点位置集合.
        /// </summary>
        internal List<XYU> O_result0 = new List<XYU>();
        internal TranType tranType = TranType.Point;
        internal VetorAffrinetype VetorAffrinetype = VetorAffrinetype.PointtoPoint;
        #endregion
        /// <summary>
        /// 获取数据
        /// </summary>
        internal void GetData()
        {
            try
            {
                // Resolved once and cached; every linked read below goes through it.
                if (unitCell == null)
                {
                    unitCell = GetJoeName();
                }

                // When a field is linked, its value is read from the upstream output each run. The
                // unboxing cast throws if that output is not a double, the outer catch reports it,
                // this field and all later ones keep their previous values, and the run fails.
                if (Linkstring1 != null)
                {
                    sender1 = unitCell.GeOutPutParamByName(Linkstring1, UI_VectorAffine.Instance.linkControls2.DataType);
                    pointx = (Double)sender1;
                }
                else
                {
                    ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls2).Text = pointx.ToString();
                }
                if (Linkstring2 != null)
                {
                    sender2 = unitCell.GeOutPutParamByName(Linkstring2, UI_VectorAffine.Instance.linkControls3.DataType);
                    pointy = (Double)sender2;
                }
                else
                {
                    ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls3).Text = pointy.ToString();
                }
                if (Linkstring3 != null)
                {
                    sender3 = unitCell.GeOutPutParamByName(Linkstring3, UI_VectorAffine.Instance.linkControls4.DataType);
                    pointangle = (Double)sender3;
                }
                else
                {
                    ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls4).Text = pointangle.ToString();
                }
                if (Linkstring4 != null)
                {
                    sender4 = unitCell.GeOutPutParamByName(Linkstring4, UI_VectorAffine.Instance.linkControls5.DataType);
                    pointtx = (Double)sender4;
                }
                else
                {
                    ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls5).Text = pointtx.ToString();
                }
                if (Linkstring5 != null)
                {
                    sender5 = unitCell.GeOutPutParamByName(Linkstring5, UI_VectorAffine.Instance.linkControls6.DataType);
                    pointty = (Double)sender5;
                }
                else
                {
                    ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls6).Text = pointty.ToString();
                }
                if (Linkstring6 != null)
                {
                    sender6 = unitCell.GeOutPutParamByName(Linkstring6, UI_VectorAffine.Instance.linkControls7.DataType);
                    pointtangle = (Double)sender6;
                }
                else
                {
                    ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls7).Text = pointtangle.ToString();
                }
                // Only the inputs for the current mode are read; in list mode the single input
                // point keeps its old values.
                switch (tranType)
                {
                    case TranType.Point:
                        if (Linkstring7 != null)
                        {
                            sender7 = unitCell.GeOutPutParamByName(Linkstring7, UI_VectorAffine.Instance.linkControls8.DataType);
                            intputpointx = (Double)sender7;
                        }
                        else
                        {
                            ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls8).Text = intputpointx.ToString();
                        }
                        if (Linkstring8 != null)
                        {
                            sender8 = unitCell.GeOutPutParamByName(Linkstring8, UI_VectorAffine.Instance.linkControls9.DataType);
                            intputpointy = (Double)sender8;
                        }
                        else
                        {
                            ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls9).Text = intputpointy.ToString();
                        }
                        break;
                    // The list is taken from sender9, the last value read through the list link.
                    case TranType.listpoint:
                        if (Linkstring9 != null)
                        {
                            sender9 = unitCell.GeOutPutParamByName(Linkstring9, UI_VectorAffine.Instance.linkControls10.DataType);
                        }
                        try
                        {
                            // A linked output may be a whole List<XYU> or a single XYU. When the
                            // cast to a list throws, L_result0 becomes a new list of that single
                            // value, so the linked list is never changed.
                            L_result0 = (List<XYU>)sender9;
                        }
                        catch
                        {
                            L_result1 = (XYU)sender9;
                            L_result0 = new List<XYU>();
                            L_result0.Add(L_result1);
                        }
                        break;
                }
                switch (this.VetorAffrinetype)
                {
                    // No matrix is built and no point is transformed, so the previous matrix and
                    // output stay as they were.
                    case VetorAffrinetype.CenterPoint:
                        break;
                    // Both angles are zero, so the matrix is a pure translation from (pointx,
                    // pointy) to (pointtx, pointty). For example, source (10, 20), target (15, 25)
                    // and input (100, 200) give output (105, 205).
                    case VetorAffrinetype.PointtoPoint:
                        HHomMat2D.VectorAngleToRigid(pointx, pointy, 0, pointtx, pointty, 0);
                        outputpointx = HHomMat2D.AffineTransPoint2d(intputpointx, intputpointy, out outputpointy);
                        break;
                    // Rotates about the source point by the angle difference pointtangle -
                    // pointangle, then moves the source point onto the target. An input equal to
                    // the source point therefore comes out as the target point.
                    case VetorAffrinetype.PointAtoPointA:
                        HHomMat2D.VectorAngleToRigid(pointx, pointy, pointangle, pointtx, pointty, pointtangle);
                        outputpointx = HHomMat2D.AffineTransPoint2d(intputpointx, intputpointy, out outputpointy);
                        break;
                }
            }
            catch
            {
                // Reports the failure in the UI and rethrows, so ExeModule logs it and returns
                // false.
                UI_Out.M_instance.Output("获取对象失败", Color.Red);
                throw;
            }

        }
        /// <summary>
        /// Set to true only while LoadFrom writes to the controls, and reset to false at its end.
        /// </summary>
        internal bool Loadfrom = false;

        /// <summary>
        /// Restores the UI from the saved state. Each linked input shows its link name and is
        /// marked as a reference, the combo box follows the mode, and the radio boxes and panel7
        /// follow the transform type.
        /// </summary>
        internal void LoadFrom()
        {
            Loadfrom = true;
            if (Linkstring1 != null)
            {
                ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls2).Text = Linkstring1;
                UI_VectorAffine.Instance.linkControls2.ControlType = VisionCore.Component.EControlType.引用;
            }
            if (Linkstring2 != null)
            {
                ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls3).Text = Linkstring2;
                UI_VectorAffine.Instance.linkControls3.ControlType = VisionCore.Component.EControlType.引用;
            }
            if (Linkstring3 != null)
            {
                ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls4).Text = Linkstring3;
                UI_VectorAffine.Instance.linkControls4.ControlType = VisionCore.Component.EControlType.引用;
            }
            if (Linkstring4 != null)
            {
                ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls5).Text = Linkstring4;
                UI_VectorAffine.Instance.linkControls5.ControlType = VisionCore.Component.EControlType.引用;
            }
            if (Linkstring5 != null)
            {
                ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls6).Text = Linkstring5;
                UI_VectorAffine.Instance.linkControls6.ControlType = VisionCore.Component.EControlType.引用;
            }
            if (Linkstring6 != null)
            {
                ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls7).Text = Linkstring6;
                UI_VectorAffine.Instance.linkControls7.ControlType = VisionCore.Component.EControlType.引用;
            }
            if (Linkstring7 != null)
            {
                ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls8).Text = Linkstring7;
                UI_VectorAffine.Instance.linkControls8.ControlType = VisionCore.Component.EControlType.引用;
            }
            if (Linkstring8 != null)
            {
                ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls9).Text = Linkstring8;
                UI_VectorAffine.Instance.linkControls9.ControlType = VisionCore.Component.EControlType.引用;
            }
            // The list link only gets its text; its control type is left as it is.
            if (Linkstring9 != null)
            {
                ((System.Windows.Forms.Control)UI_VectorAffine.Instance.linkControls10).Text = Linkstring9;
            }
            // Combo box indices 0, 1 and 2 map to PointtoPoint, PointAtoPointA and CenterPoint.
            switch (this.VetorAffrinetype)
            {
                case VetorAffrinetype.PointtoPoint:
                    UI_VectorAffine.Instance.cComboBox1.SelectedIndex = 0;
                    break;
                case VetorAffrinetype.PointAtoPointA:
                    UI_VectorAffine.Instance.cComboBox1.SelectedIndex = 1;
                    break;
                case VetorAffrinetype.CenterPoint:
                    UI_VectorAffine.Instance.cComboBox1.SelectedIndex = 2;
                    break;

            }
            // panel7 is shown only in list mode.
            switch (tranType)
            {
                case TranType.Point:
                    UI_VectorAffine.Instance.cRadioBox1.Checked = true;
                    UI_VectorAffine.Instance.cRadioBox2.Checked = false;
                    UI_VectorAffine.Instance.panel7.Visible = false;
                    break;
                case TranType.listpoint:
                    UI_VectorAffine.Instance.cRadioBox2.Checked = true;
                    UI_VectorAffine.Instance.cRadioBox1.Checked = false;
                    UI_VectorAffine.Instance.panel7.Visible = true;
                    break;
            }
            Loadfrom = false;
        }

        /// <summary>
        /// 模块执行的方法过程
        /// </summary>
        /// <returns></returns>
        public override bool ExeModule()
        {
            try
            {
                // When the module is disabled, nothing is computed or published, and the run still
                // counts as a success.
                if (ModuleParam.IsUse == true)
                {
                    // Fills the inputs and, in the vector modes, rebuilds the matrix; its
                    // exceptions reach the catch below.
                    GetData();
                    #region 当前模块结果数据存贮结果对象为空时新建        
                    if (ResultsList == null)
                        ResultsList = new List<CommonResult>();
                    #endregion
                    #region 清空当前结果数据，防止出现上次的数据
                    // ResultsList is the same instance that is registered in ResultsDic, so
                    // clearing it also empties that entry from the previous run.
                    if (ResultsList.Count > 0)
                        ResultsList.Clear();
                    #endregion
                    #region Cthread.ResultsDic结果集是否存在，不存在则新建
                    if (unitCell.ResultsDic == null)
                        unitCell.ResultsDic = new Dictionary<string, List<CommonResult>>();
                    #endregion
                    #region 将模块结果集实例存储到Cthread.ResultsDic结果集中
                    // Registered only on the first run; later runs reuse the same list instance.
                    if (!unitCell.ResultsDic.ContainsKey(ModuleParam.ModuleName))
                    {
                        unitCell.ResultsDic.Add(ModuleParam.ModuleName, ResultsList);
                    }
                    commonResult = new CommonResult();
                    #endregion
                    switch (tranType)
                    {
                        case TranType.Point:
                            // The point is transformed again unless both coordinates are zero.
                            // Then the output keeps the value GetData produced, which also covers
                            // a matrix that was just rebuilt.
                            if (intputpointx != 0 || intputpointy != 0)
                                outputpointx = HHomMat2D.AffineTransPoint2d(intputpointx, intputpointy, out outputpointy);

                            commonResult.Q_ROW = outputpointx;
                            commonResult.Q_COL = outputpointy;
                            ResultsList.Add(commonResult);
                            break;
                        case TranType.listpoint:
                            // Each transformed point keeps the U of its source, so the matrix does
                            // not rotate the angles.
                            XYU y = new XYU();
                            O_result0.Clear();
                            for (int i = 0; i < L_result0.Count; i++)
                            {
                                // AffineTransPoint2d returns the first coordinate and writes the
                                // second to outputpointy. After the loop both hold the last
                                // point's result; with an empty list they keep the values from
                                // GetData.
                                outputpointx = HHomMat2D.AffineTransPoint2d(L_result0[i].Point.X, L_result0[i].Point.Y, out outputpointy);
                                y.Point.X = outputpointx;
                                y.Point.Y = outputpointy;
                                y.U = L_result0[i].U;
                                O_result0.Add(y);
                                #region 将各模块检测结果存贮到相对应的结果集中
                                commonResult.Q_ROW = O_result0[i].Point.X;
                                commonResult.Q_COL = O_result0[i].Point.Y;
                                commonResult.Q_Angle = O_result0[i].U;
                                ResultsList.Add(commonResult);
                                #endregion
                            }
                            break;

                    }
                    #region 存贮当前模块结果数据集实例存储到Cthread.ResultsDic结果集中
                    // Written again so the entry refers to this list even if the key was added
                    // with another instance.
                    unitCell.ResultsDic[ModuleParam.ModuleName] = ResultsList;
                    #endregion  
                    // Published outputs are the matrix, the last transformed row and column, and
                    // the list of transformed points.
                    AddOutPutParam("仿射变换矩阵", DataType.computed_data.ToString(), HHomMat2D);
                    AddOutPutParam("输出Row", DataType.double_y.ToString(), outputpointx);
                    AddOutPutParam("输出Col", DataType.double_y.ToString(), outputpointy);
                    AddOutPutParam("点位置集合", DataType.List.ToString(), O_result0);
                    // Shown to four decimals, so 105 is displayed as 105.0000.
                    UI_VectorAffine.Instance.cTextBox1.TextStr = outputpointx.ToString("0.0000");
                    UI_VectorAffine.Instance.cTextBox2.TextStr = outputpointy.ToString("0.0000");

                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including the rethrow from GetData, is logged and reported as
                // false.
                Log.SaveError(ex);
                return false;
            }
        }
    }
}
