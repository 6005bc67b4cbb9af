/*
 * Uses a small infeasible LP to check conflict analysis and feasibility relaxation, then solves a
 * two-objective model by priority. Each feasibility relaxation changes the model itself, so the
 * Optimize that follows solves the relaxed problem and its results are read from the same model.
 */
using Mindopt;
using Xunit;

public class RelaxationTests
{
    // x in [0, 1], y in [0, 10]; x + y >= 5 and y <= 1 can't both hold; x - y <= 10 is beside it.
    static MDOModel Infeasible(out MDOVar x, out MDOVar y, out MDOConstr[] c)
    {
        var model = Quiet.Model();
        x = model.AddVar(0, 1, 1, MDO.CONTINUOUS, "x");
        y = model.AddVar(0, 10, 0, MDO.CONTINUOUS, "y");
        c = new[] { model.AddConstr(x + y >= 5), model.AddConstr(1.0 * y <= 1), model.AddConstr(x - y <= 10) };
        return model;
    }

    [Fact]
    public void TheIisHoldsTheRowsAndBoundsThatConflict()
    {
        using var model = Infeasible(out var x, out var y, out var c);
        model.ComputeIIS();
        // x + y >= 5 and y <= 1 conflict together with x's upper bound of 1; x - y <= 10 and y's
        // bound of 10 play no part.
        Assert.Equal(new[] { 1, 1, 0 }, model.Get(MDO.IntAttr.IISConstr, c));
        Assert.Equal(new[] { 1, 0 }, model.Get(MDO.IntAttr.IISCol, new[] { x, y }));
        Assert.Equal(1, c[1].Get(MDO.IntAttr.IISRow));
        model.Remove(c[1]);
        // Without y <= 1 the model is feasible (x = 1, y = 4), so there is no IIS to find.
        Assert.Equal(MDO.Error.IIS_FEASIBLE, Assert.Throws<MDOException>(() => model.ComputeIIS()).ErrorCode);
    }

    [Fact]
    public void TheLeastPenaltyThenTheObjective()
    {
        using var model = Infeasible(out var x, out var y, out var c);
        // Raising x costs 1 a unit, raising y's row 2: the least penalty is 3, with x = 4.
        double penalty = model.FeasRelax(MDO.FEASRELAX_LINEAR, true, new[] { x }, new[] { 1.0 }, new[] { 1.0 }, new[] { c[1] }, new[] { 2.0 });
        Assert.Equal(3.0, penalty, 6);
        model.Optimize();
        Assert.Equal(MDO.Status.OPTIMAL, model.Get(MDO.IntAttr.Status));
        Assert.Equal(4.0, x.Get(MDO.DoubleAttr.X), 6);
        Assert.Equal(4.0, model.Get(MDO.DoubleAttr.ObjVal), 6);
        Assert.Equal(5.0, c[0].Get(MDO.DoubleAttr.Activity), 6);
        Assert.Equal(3, model.Get(MDO.IntAttr.NumConstrs));
    }

    [Fact]
    public void ThePenaltyAloneForEveryBoundAndRow()
    {
        using var model = Infeasible(out var x, out var y, out var c);
        // Squared violations of x <= 1, y <= 1 and x + y >= 5, each 1, cost 3.
        Assert.Equal(0.0, model.FeasRelax(MDO.FEASRELAX_QUADRATIC, false, true, true));
        model.Optimize();
        Assert.Equal(3.0, model.Get(MDO.DoubleAttr.ObjVal), 4);
        // Spreading the shortfall of 3 evenly costs 1² + 1² + 1² = 3, against 9 for a single
        // violation of 3, so x = 1 + 1 = 2.
        Assert.Equal(2.0, x.Get(MDO.DoubleAttr.X), 4);
        Assert.Equal(2, model.Get(MDO.IntAttr.NumVars));
        model.FeasRelax(MDO.FEASRELAX_CARDINALITY, false, true, true);
        model.Optimize();
        // Relaxing x's bound alone is enough, so the least count of violations is 1.
        Assert.Equal(1.0, model.Get(MDO.DoubleAttr.ObjVal), 6);
    }

    [Fact]
    public void ObjectivesAreSolvedByPriority()
    {
        using var model = Quiet.Model();
        var x = model.AddVar(0, 10, 0, MDO.CONTINUOUS, "x");
        var y = model.AddVar(0, 8, 0, MDO.CONTINUOUS, "y");
        model.AddConstr(x + y <= 10);
        model.Set(MDO.IntAttr.ModelSense, MDO.MAXIMIZE);
        // Before any SetObjectiveN the model has a single objective, so ObjNVal is refused.
        Assert.Equal(MDO.Error.MODEL_SINGLE_OBJ_MODEL, Assert.Throws<MDOException>(() => model.Get(MDO.DoubleAttr.ObjNVal)).ErrorCode);
        // First x + y, kept within 1 of its best; then 2y - x.
        model.SetObjectiveN(x + y, 0, 2, 1, 1, 0, "sum");
        model.SetObjectiveN(2 * y - x, 1, 1, 1, 0, 0, "lean");
        model.Optimize();
        Assert.Equal(2, model.Get(MDO.IntAttr.NumObj));
        Assert.Equal(1.0, x.Get(MDO.DoubleAttr.X), 6);
        // x + y is at most 10, so it is kept at 9 or more. 2y - x then takes y = 8 and x = 1,
        // giving x + y = 9 and 2y - x = 15.
        Assert.Equal(9.0, model.Get(MDO.DoubleAttr.ObjNVal), 6);
        model.Set(MDO.IntParam.ObjNumber, 1);
        Assert.Equal(15.0, model.Get(MDO.DoubleAttr.ObjNVal), 6);
        Assert.Equal(1, model.Get(MDO.IntAttr.ObjNPriority));
        // With ObjNumber 1, ObjN gives x's coefficient in 2y - x, which is -1.
        Assert.Equal(-1.0, x.Get(MDO.DoubleAttr.ObjN));
        model.Set(MDO.IntParam.ObjNumber, 2);
        Assert.Equal(MDO.Error.MODEL_INVALID_OBJN_IDX, Assert.Throws<MDOException>(() => model.Get(MDO.DoubleAttr.ObjNWeight)).ErrorCode);
    }
}
