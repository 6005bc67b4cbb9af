/*
 * Drives a small integer program through the solver callback and checks what the callback sees and
 * can do during the search. Recorder logs every Where it is called with, reads the presolved
 * variable count at MIPSTART, solution sums at MIPSOL and relaxation values at MIPNODE, and wraps
 * the protected cut, branch, node-relaxation and solution calls as public methods. Each test
 * installs a Recorder with SetCallback before Optimize and steers it through AtNode, which runs at
 * each MIPNODE; returning true aborts the solve.
 */
using System;
using System.Collections.Generic;
using Mindopt;
using Xunit;

public class CallbackTests
{
    // max x + y over integers in [0, 5] with 2x + 2y <= 3: the LP relaxation gives 1.5, the MIP 1.
    static MDOModel Mip(out MDOVar x, out MDOVar y)
    {
        var model = Quiet.Model();
        x = model.AddVar(0, 5, 1, MDO.INTEGER, "x");
        y = model.AddVar(0, 5, 1, MDO.INTEGER, "y");
        model.AddConstr(2 * x + 2 * y <= 3);
        model.Set(MDO.IntAttr.ModelSense, MDO.MAXIMIZE);
        return model;
    }

    /// <summary>
    /// The public wrappers exist so the test lambdas, which run outside the subclass, can reach the
    /// protected callback members.
    /// </summary>
    class Recorder : MDOCallback
    {
        public MDOVar X, Y;
        public List<int> Wheres = new List<int>();
        public List<double> Relaxations = new List<double>();
        public List<double> Solutions = new List<double>();
        public int Vars, BadWhat;
        public double NodeRel = -1;
        public Func<Recorder, bool> AtNode = r => false;
        public new int Where => base.Where;
        public void Cut(MDOTempConstr c) => AddCut(c);
        public void Branch(MDOVar v, int way) => AddBranch(v, 0.5, way);
        public double Rel(MDOVar v) => GetNodeRel(v);
        public MDO.Result<double> Try(MDOVar v, double value) { SetSolution(v, value); return UseSolution(); }

        protected override void OnCallback()
        {
            Wheres.Add(Where);
            if (Where == MDO.Callback.MIPSTART) Vars = GetIntInfo(MDO.Callback.PRE_NUMVARS);
            if (Where == MDO.Callback.MIPSOL)
            {
                // Reads the solution once per variable and once through the array overload, so the
                // sum is the objective x + y of that solution.
                Solutions.Add(GetSolution(X) + GetSolution(new[] { Y })[0]);
                // MIP_RELVAL is read at MIPNODE; here the call must fail, and its error code is
                // kept for the test.
                try { GetDoubleInfo(MDO.Callback.MIP_RELVAL); }
                catch (MDOException e) { BadWhat = e.ErrorCode; }
            }
            if (Where == MDO.Callback.MIPNODE)
            {
                Relaxations.Add(GetDoubleInfo(MDO.Callback.MIP_RELVAL));
                if (AtNode(this)) Abort();
            }
        }
    }

    [Fact]
    public void TheCallbackSeesEachPointOfTheSearch()
    {
        using var model = Mip(out var x, out var y);
        var cb = new Recorder { X = x, Y = y };
        model.SetCallback(cb);
        model.Optimize();
        Assert.Equal(MDO.Status.OPTIMAL, model.Get(MDO.IntAttr.Status));
        Assert.Equal(MDO.Callback.MIPSTART, cb.Wheres[0]);
        Assert.Contains(MDO.Callback.MIPNODE, cb.Wheres);
        Assert.Equal(2, cb.Vars);
        Assert.Equal(1.5, cb.Relaxations[0], 6);
        Assert.Equal(1.0, cb.Solutions[cb.Solutions.Count - 1], 6);
        Assert.Equal(MDO.Error.CB_INVALID_WHAT, cb.BadWhat);
    }

    [Fact]
    public void ACutChangesTheRelaxation()
    {
        using var model = Mip(out var x, out var y);
        var cb = new Recorder { X = x, Y = y };
        // The cut x + y <= 1 is added at the first node. Integers meeting 2x + 2y <= 3 already
        // satisfy it, so the next relaxation drops from 1.5 to 1 while the MIP optimum stays 1.
        cb.AtNode = r => { if (r.Relaxations.Count == 1) r.Cut(x + y <= 1); return false; };
        model.SetCallback(cb);
        model.Optimize();
        Assert.Equal(1.0, cb.Relaxations[1], 6);
        Assert.Equal(1.0, model.Get(MDO.DoubleAttr.ObjVal), 6);
    }

    [Fact]
    public void ABranchRequestTakesTheNamedSideFirst()
    {
        foreach (int way in new[] { 1, -1 })
        {
            using var model = Mip(out var x, out var y);
            var cb = new Recorder { X = x, Y = y };
            MDOVar branched = null;
            var rel = new List<double>();
            cb.AtNode = r =>
            {
                // Only the first node branches, on whichever of x and y has a fractional
                // relaxation value (Math.Abs because % keeps the sign of x); later nodes record
                // that variable's value.
                if (branched is not null) rel.Add(r.Rel(branched));
                else r.Branch(branched = Math.Abs(r.Rel(x) % 1) > 1e-6 ? x : y, way);
                return false;
            };
            model.SetCallback(cb);
            model.Optimize();
            // With way 1 the first recorded value should be 1 or more, and with way -1 it should
            // be 0 or less.
            Assert.True(way > 0 ? rel[0] >= 1 - 1e-9 : rel[0] <= 1e-9);
        }
    }

    [Fact]
    public void ASolutionIsCompletedAndTaken()
    {
        using var model = Mip(out var x, out var y);
        var cb = new Recorder { X = x, Y = y };
        MDO.Result<double> good = null, bad = null;
        // Only at the first node: x = 2 breaks 2x + 2y <= 3 (4 > 3) and is rejected, while x = 1
        // is accepted with an objective of 1.
        cb.AtNode = r => { if (good == null) { bad = r.Try(x, 2); good = r.Try(x, 1); } return false; };
        model.SetCallback(cb);
        model.Optimize();
        Assert.True(good.Success);
        Assert.Equal(1.0, good.Data, 6);
        Assert.False(bad.Success);
        Assert.Equal(1.0, model.Get(MDO.DoubleAttr.ObjVal), 6);
    }

    [Fact]
    public void AbortInterruptsTheSolve()
    {
        using var model = Mip(out var x, out var y);
        // Returning true aborts at the first node, so exactly one relaxation is recorded.
        var cb = new Recorder { X = x, Y = y, AtNode = r => true };
        model.SetCallback(cb);
        model.Optimize();
        Assert.Equal(MDO.Status.INTERRUPTED, model.Get(MDO.IntAttr.Status));
        Assert.Single(cb.Relaxations);
    }
}
