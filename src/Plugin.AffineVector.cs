/*
 * Declares two enums whose first members are explicitly zero, so later members count upward.
 */
namespace ZenviNo
{

    enum TranType
    {
        Point = 0,
        listpoint
    }
    enum VetorAffrinetype
    {
        PointtoPoint = 0,
        PointAtoPointA,
        /// <summary>
        /// CenterPoint implicitly equals 2.
        /// </summary>
        CenterPoint,
    }
}
