/*
 * Solves a convex QP and a QCP, checking the optimum, duals and activity, then checks that an
 * integer QP is refused.
 */
using Mindopt;
using Xunit;

public class QuadraticTests
{
    [Fact]
    public void AConvexQpReachesItsOptimum()
    {
        using var model = Quiet.Model();
        // min x^2 + y^2 - 2x - 4y + 5 with x + y <= 1: the projection of (1, 2), x = 0, y = 1.
        var x = model.AddVar(-10, 10, 0, MDO.CONTINUOUS, "x");
        var y = model.AddVar(-10, 10, 0, MDO.CONTINUOUS, "y");
        var c = model.AddConstr(x + y <= 1);
        var obj = x * x + y * y - 2 * x - 4 * y + 5;
        model.SetObjective(obj, MDO.MINIMIZE);
        model.Optimize();
        Assert.Equal(MDO.Status.OPTIMAL, model.Get(MDO.IntAttr.Status));
        // At (0, 1): 0 + 1 - 0 - 4 + 5 = 2, and obj.Value evaluates the same expression at the
        // solution.
        Assert.Equal(2.0, model.Get(MDO.DoubleAttr.ObjVal), 5);
        Assert.Equal(0.0, x.Get(MDO.DoubleAttr.X), 5);
        Assert.Equal(1.0, y.Get(MDO.DoubleAttr.X), 5);
        Assert.Equal(2.0, obj.Value, 5);
        // At (0, 1) the objective's slopes are 2x - 2 = -2 and 2y - 4 = -2, both matching the
        // binding row's dual of -2.
        Assert.Equal(-2.0, c.Get(MDO.DoubleAttr.DualSoln), 5);
        Assert.Equal(1.0, c.Get(MDO.DoubleAttr.Activity), 5);
        Assert.True(model.Get(MDO.IntAttr.IPM_NumIters) > 0);
    }

    [Fact]
    public void AQcpReachesItsOptimum()
    {
        using var model = Quiet.Model();
        // max x + y with x^2 + y^2 <= 2: x = y = 1.
        var x = model.AddVar(-5, 5, 1, MDO.CONTINUOUS, "x");
        var y = model.AddVar(-5, 5, 1, MDO.CONTINUOUS, "y");
        var q = model.AddQConstr(x * x + y * y <= 2, "disc");
        model.Set(MDO.IntAttr.ModelSense, MDO.MAXIMIZE);
        model.Optimize();
        Assert.Equal(MDO.Status.OPTIMAL, model.Get(MDO.IntAttr.Status));
        Assert.Equal(2.0, model.Get(MDO.DoubleAttr.ObjVal), 5);
        Assert.Equal(1.0, y.Get(MDO.DoubleAttr.X), 5);
        // At x = y = 1 the objective gradient (1, 1) is 0.5 times the constraint gradient (2, 2),
        // hence the dual 0.5.
        Assert.Equal(0.5, q.Get(MDO.DoubleAttr.DualSoln), 5);
    }

    [Fact]
    public void AnIntegerQpIsRefused()
    {
        using var model = Quiet.Model();
        var x = model.AddVar(0, 5, 0, MDO.INTEGER, "x");
        model.SetObjective(x * x);
        // x is integer and the objective quadratic; the test expects no solver to be available for
        // that.
        var e = Assert.Throws<MDOException>(() => model.Optimize());
        Assert.Equal(MDO.Error.ABORT_SOLVER_NOT_AVAILABLE, e.ErrorCode);
    }
}
