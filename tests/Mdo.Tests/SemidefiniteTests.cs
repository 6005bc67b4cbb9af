/*
 * Builds small semidefinite models and checks how they solve: one whose optimum is a matrix's
 * smallest eigenvalue, one mixing a scalar with two PSD variables and a range row, and one mixing
 * a binary variable with a PSD variable. Each test gets a silent model from Quiet, solves it, then
 * checks status, objective and row values.
 */
using Mindopt;
using Xunit;

public class SemidefiniteTests
{
    // [[2, 1], [1, 2]] by its lower triangle: an off-diagonal entry stands for its mirror too.
    static readonly MDOMatrix C = new MDOMatrix(2, 2, 3, 0, new[] { 0, 2, 3 }, new[] { 2.0, 1, 2 });
    /// <summary>
    /// Flat indices 0 and 3 are (0,0) and (1,1) of a 2x2, so &lt;I, X&gt; is trace X.
    /// </summary>
    static readonly MDOMatrix I = new MDOMatrix(2, 2, 2, 0, new[] { 0, 3 }, new[] { 1.0, 1 });

    [Fact]
    public void TheSmallestEigenvalueAsAnSdp()
    {
        using var model = Quiet.Model();
        // min <C, X> with trace X = 1: the smallest eigenvalue of C, 1, at X = v v' for v = (1, -1) / sqrt 2.
        var p = model.AddPsdVar(C, "P");
        var trace = model.AddPsdConstr(new MDOPsdExpr(p, I), MDO.EQUAL, 1, "trace");
        model.Optimize();
        Assert.Equal(MDO.Status.OPTIMAL, model.Get(MDO.IntAttr.Status));
        Assert.Equal(1.0, model.Get(MDO.DoubleAttr.ObjVal), 4);
        var x = p.Get(MDO.MatAttr.PsdX);
        Assert.Equal(4, x.Nzs);
        // v v' is [[0.5, -0.5], [-0.5, 0.5]], so the solution has four entries and the second is
        // an off-diagonal -0.5.
        Assert.Equal(-0.5, x.Data(1), 4);
        Assert.Equal(1.0, trace.Get(MDO.DoubleAttr.Activity), 4);
        Assert.Equal(1.0, trace.Get(MDO.DoubleAttr.DualSoln), 4);
    }

    [Fact]
    public void ScalarsTwoPsdVariablesAndARangeRow()
    {
        using var model = Quiet.Model();
        // min x + <C, P> + <I, Q> with trace P = 1 and 1 <= x + trace Q <= 3: 1 + 1.
        var x = model.AddVar(0, 10, 0, MDO.CONTINUOUS, "x");
        var p = model.AddPsdVar(2, "P");
        var q = model.AddPsdVar(2, "Q");
        model.AddPsdConstr(p * I, '=', 1);
        // x and trace Q are both nonnegative and cost 1 each, so the minimum puts the row at its
        // lower bound 1, giving 1 + 1.
        var range = model.AddRangePsdConstr(new MDOPsdExpr(q, I) + x, 1, 3, "range");
        var obj = new MDOPsdExpr(p, C) + new MDOPsdExpr(q, I) + x;
        model.SetObjective(obj, MDO.MINIMIZE);
        model.Optimize();
        Assert.Equal(MDO.Status.OPTIMAL, model.Get(MDO.IntAttr.Status));
        Assert.Equal(2.0, model.Get(MDO.DoubleAttr.ObjVal), 4);
        Assert.Equal(2.0, obj.Value, 4);
        Assert.Equal(1.0, range.Get(MDO.DoubleAttr.Activity), 4);
        Assert.Equal(3.0, range.Get(MDO.DoubleAttr.PsdCRHS));
        Assert.InRange(x.Get(MDO.DoubleAttr.X), -1e-6, 1 + 1e-6);
    }

    [Fact]
    public void IntegerVariablesWithPsdPartsAreRefused()
    {
        using var model = Quiet.Model();
        model.AddVar(0, 1, 0, MDO.BINARY, "b");
        model.AddPsdVar(2, "P");
        // With a binary variable beside a PSD variable, Optimize is expected to throw this error
        // code.
        Assert.Equal(MDO.Error.ABORT_SOLVER_NOT_AVAILABLE, Assert.Throws<MDOException>(() => model.Optimize()).ErrorCode);
    }
}
