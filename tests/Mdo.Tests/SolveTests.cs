/*
 * Solves small LPs and MIPs and checks statuses, primal and dual values, basis, the solution pool
 * and search limits. It also round-trips model, solution, start and parameter files. Lp builds the
 * shared example, and each test builds its own copy of it and calls Optimize before reading
 * results.
 */
using System.IO;
using Mindopt;
using Xunit;

public class SolveTests
{
    // max 3x + 2y, x + y <= 4, x + 3y <= 6, x <= 3: x = 3, y = 1, objective 11.
    static MDOModel Lp(out MDOVar x, out MDOVar y, out MDOConstr[] c)
    {
        var model = Quiet.Model();
        x = model.AddVar(0, 3, 3, MDO.CONTINUOUS, "x");
        y = model.AddVar(0, MDO.INFINITY, 2, MDO.CONTINUOUS, "y");
        // c0 binds at x = 3, y = 1, while c1 reaches only 3 + 3 = 6 against 9.
        c = new[] { model.AddConstr(x + y <= 4, "c0"), model.AddConstr(x + 3 * y <= 9, "c1") };
        model.Set(MDO.IntAttr.ModelSense, MDO.MAXIMIZE);
        return model;
    }

    [Fact]
    public void AnLpGivesItsSolutionDualsAndBasis()
    {
        using var model = Lp(out var x, out var y, out var c);
        model.Optimize();
        Assert.Equal(MDO.Status.OPTIMAL, model.Get(MDO.IntAttr.Status));
        Assert.Equal(11.0, model.Get(MDO.DoubleAttr.ObjVal), 6);
        Assert.Equal(new[] { 3.0, 1.0 }, model.Get(MDO.DoubleAttr.X, new[] { x, y }));
        // Raising c0 lets y grow at a gain of 2 and the slack c1 is worth nothing, so x earns 3 -
        // 2 = 1 beyond what c0 charges it.
        Assert.Equal(2.0, c[0].Get(MDO.DoubleAttr.DualSoln), 6);
        Assert.Equal(0.0, c[1].Get(MDO.DoubleAttr.DualSoln), 6);
        Assert.Equal(1.0, x.Get(MDO.DoubleAttr.RC), 6);
        Assert.Equal(6.0, c[1].Get(MDO.DoubleAttr.Activity), 6);
        Assert.Equal(1, y.Get(MDO.IntAttr.ColBasis));
        Assert.Equal(1, c[1].Get(MDO.IntAttr.RowBasis));
        Assert.Equal(11.0, (3 * x + 2 * y).Value, 6);
        Assert.Equal(1, model.Get(MDO.IntAttr.HasSolution));
        // Reset with 0 drops the solution, so X is unavailable until the next solve.
        model.Reset(0);
        Assert.Equal(MDO.Error.NO_SOLN, Assert.Throws<MDOException>(() => x.Get(MDO.DoubleAttr.X)).ErrorCode);
        // Another method value reaches the same optimum, checked to 4 places.
        model.Set(MDO.IntParam.Method, 2);
        model.Optimize();
        Assert.Equal(11.0, model.Get(MDO.DoubleAttr.ObjVal), 4);
    }

    [Fact]
    public void InfeasibleAndUnboundedModels()
    {
        using var model = Lp(out var x, out var y, out var c);
        // x + y >= 5 clashes with x + y <= 4, and the lower bound 4 on x also clashes with its
        // upper bound 3; undoing the bound leaves the first clash.
        var d = model.AddConstr(x + y >= 5);
        x.Set(MDO.DoubleAttr.LB, 4);
        model.Optimize();
        Assert.Equal(MDO.Status.INFEASIBLE, model.Get(MDO.IntAttr.Status));
        x.Set(MDO.DoubleAttr.LB, 0);
        model.Optimize();
        Assert.Equal(MDO.Status.INFEASIBLE, model.Get(MDO.IntAttr.Status));
        Assert.Equal(MDO.Error.NO_SOLN, Assert.Throws<MDOException>(() => model.Get(MDO.DoubleAttr.ObjVal)).ErrorCode);
        model.Remove(d);
        model.Remove(c[0]);
        model.Remove(c[1]);
        // With every row gone, y rises without limit in a maximize problem, and a primal ray is
        // reported.
        model.Optimize();
        Assert.Equal(MDO.Status.UNBOUNDED, model.Get(MDO.IntAttr.Status));
        Assert.Equal(1, model.Get(MDO.IntAttr.HasPrimalRay));
    }

    [Fact]
    public void AMipRespectsIntegersSemicontinuousSosAndIndicators()
    {
        using var model = Quiet.Model();
        // max x + y + z + w + s over integers x, y <= 2.5 each; SOS1 on {x, y}; z semicontinuous in
        // [2, 3] with z <= 1.5 unless zero; indicator b = 1 -> w <= 0.5, and b + w >= 1.
        var x = model.AddVar(0, 2.5, 1, MDO.INTEGER, "x");
        var y = model.AddVar(0, 2.5, 1, MDO.INTEGER, "y");
        var z = model.AddVar(2, 3, 1, MDO.SEMICONT, "z");
        var w = model.AddVar(0, 4, 1, MDO.CONTINUOUS, "w");
        var b = model.AddVar(0, 1, -3, MDO.BINARY, "b");
        model.AddConstr(1.0 * z <= 1.5);
        model.AddConstr(w + 4 * b <= 4);
        model.AddSOS(new[] { x, y }, new[] { 1.0, 2.0 }, MDO.SOS_TYPE1);
        model.AddGenConstrIndicator(b, 0, 1.0 * w, '<', 0.5);
        model.Set(MDO.IntAttr.ModelSense, MDO.MAXIMIZE);
        // x and y are at most 2 as integers, and the SOS lets only one be nonzero, giving 2. z
        // can't reach 2 under z <= 1.5, so it is 0. b = 1 forces w <= 0 and costs 3, so b = 0 and
        // the indicator caps w at 0.5, giving 2 + 0.5 = 2.5.
        model.Optimize();
        Assert.Equal(MDO.Status.OPTIMAL, model.Get(MDO.IntAttr.Status));
        Assert.Equal(2.5, model.Get(MDO.DoubleAttr.ObjVal), 6);
        Assert.Equal(2.0, x.Get(MDO.DoubleAttr.X) + y.Get(MDO.DoubleAttr.X), 6);
        Assert.Equal(0.0, z.Get(MDO.DoubleAttr.X), 6);
        Assert.Equal(0.5, w.Get(MDO.DoubleAttr.X), 6);
        Assert.Equal(5, model.Get(MDO.IntAttr.NumVars));
        Assert.True(model.Get(MDO.IntAttr.SolCount) >= 1);
        // The dual bound equals the objective, so the gap is zero.
        Assert.Equal(2.5, model.Get(MDO.DoubleAttr.DualObjVal), 6);
        Assert.Equal(0.0, model.Get(MDO.DoubleAttr.MIP_GapAbs), 6);
        // Solution numbers run up to SolCount - 1, so SolCount itself is out of range; number 0
        // matches X.
        model.Set(MDO.IntParam.MIP_SolutionNumber, model.Get(MDO.IntAttr.SolCount));
        Assert.Equal(MDO.Error.INVALID_SOL_IDX, Assert.Throws<MDOException>(() => x.Get(MDO.DoubleAttr.Xn)).ErrorCode);
        model.Set(MDO.IntParam.MIP_SolutionNumber, 0);
        Assert.Equal(x.Get(MDO.DoubleAttr.X), x.Get(MDO.DoubleAttr.Xn));
    }

    [Fact]
    public void StartValuesAreTheFirstSolution()
    {
        using var model = Quiet.Model();
        var x = model.AddVar(0, 5, 1, MDO.INTEGER, "x");
        var y = model.AddVar(0, 5, 1, MDO.INTEGER, "y");
        model.AddConstr(2 * x + 2 * y <= 3);
        model.Set(MDO.IntAttr.ModelSense, MDO.MAXIMIZE);
        // The start (0, 0) is feasible with objective 0, and the test expects it as the last
        // solution in the pool, after the optimum 1.
        model.Set(MDO.DoubleAttr.Start, new[] { x, y }, new[] { 0.0, 0.0 });
        model.Optimize();
        Assert.Equal(1.0, model.Get(MDO.DoubleAttr.ObjVal), 6);
        model.Set(MDO.IntParam.MIP_SolutionNumber, model.Get(MDO.IntAttr.SolCount) - 1);
        Assert.Equal(0.0, x.Get(MDO.DoubleAttr.Xn) + y.Get(MDO.DoubleAttr.Xn), 6);
    }

    [Fact]
    public void SearchLimitsEndTheMipSolve()
    {
        using var model = Quiet.Model();
        var x = model.AddVars(new[] { 0.0, 0, 0 }, new[] { 5.0, 5, 5 }, new[] { 3.0, 2, 4 }, new[] { 'I', 'I', 'I' });
        model.AddConstr(2 * x[0] + 3 * x[1] + 5 * x[2] <= 7.5);
        model.Set(MDO.IntAttr.ModelSense, MDO.MAXIMIZE);
        // One solution ends the first search; -1 is set back before a node limit of 0 is tried.
        model.Set(MDO.IntParam.MIP_MaxSols, 1);
        model.Optimize();
        Assert.Equal(MDO.Status.SOLUTION_LIMIT, model.Get(MDO.IntAttr.Status));
        Assert.Equal(1, model.Get(MDO.IntAttr.SolCount));
        model.Set(MDO.IntParam.MIP_MaxSols, -1);
        model.Set(MDO.IntParam.MIP_MaxNodes, 0);
        model.Optimize();
        Assert.Equal(MDO.Status.NODE_LIMIT, model.Get(MDO.IntAttr.Status));
    }

    [Fact]
    public void ModelFilesAreWrittenAndReadBack()
    {
        string dir = Path.GetTempPath();
        foreach (string ext in new[] { ".mps", ".lp" })
        {
            using var model = Lp(out var x, out var y, out var c);
            // Making x integer means the files must carry the variable type; x = 3 is already
            // integral, so the optimum stays 11.
            x.Set(MDO.CharAttr.VType, MDO.INTEGER);
            model.Write(dir + "mdo" + ext);
            using var env = new MDOEnv();
            env.Set(MDO.IntParam.OutputFlag, 0);
            using var read = new MDOModel(env, dir + "mdo" + ext);
            Assert.Equal(2, read.Get(MDO.IntAttr.NumVars));
            Assert.Equal('I', read.GetVarByName("x").Get(MDO.CharAttr.VType));
            read.Optimize();
            Assert.Equal(11.0, read.Get(MDO.DoubleAttr.ObjVal), 6);
        }
        using var env2 = new MDOEnv();
        Assert.Equal(MDO.Error.FILE_READ_ERROR, Assert.Throws<MDOException>(() => new MDOModel(env2, dir + "none.mps")).ErrorCode);
        // A missing file fails on reading, and an unknown extension fails on format.
        Assert.Equal(MDO.Error.FORMAT_ERROR, Assert.Throws<MDOException>(() => new MDOModel(env2, dir + "mdo.xyz")).ErrorCode);
    }

    [Fact]
    public void SolutionsStartsAndParametersGoThroughFiles()
    {
        string dir = Path.GetTempPath();
        using var model = Lp(out var x, out var y, out var c);
        // A solution file needs a solution, so writing one before Optimize fails.
        Assert.Equal(MDO.Error.NO_SOLN, Assert.Throws<MDOException>(() => model.Write(dir + "mdo.sol")).ErrorCode);
        model.Optimize();
        model.Write(dir + "mdo.sol");
        Assert.Contains("y 1", File.ReadAllText(dir + "mdo.sol"));
        File.WriteAllText(dir + "mdo.mst", "x 2\ny 0.5\n");
        // Reading the start file sets the Start of each named variable.
        model.Read(dir + "mdo.mst");
        Assert.Equal(2.0, x.Get(MDO.DoubleAttr.Start));
        Assert.Equal(0.5, y.Get(MDO.DoubleAttr.Start));
        model.Set(MDO.IntParam.MIP_MaxNodes, 9);
        model.Write(dir + "mdo.prm");
        model.Set(MDO.IntParam.MIP_MaxNodes, 1);
        // The extension decides what Write and Read handle; here the .prm file brings MIP_MaxNodes
        // back from 1 to 9.
        model.Read(dir + "mdo.prm");
        Assert.Equal(9, model.Get(MDO.IntParam.MIP_MaxNodes));
        Assert.Equal(MDO.Error.FORMAT_ERROR, Assert.Throws<MDOException>(() => model.Write(dir + "mdo.xyz")).ErrorCode);
    }
}
