/*
 * Builds models piece by piece and reads every part back. The parts are variables added singly, in
 * bulk, by slice and with columns; linear, range, quadratic, PSD, SOS and indicator constraints;
 * and objectives. It also covers attributes by scalar, array and multidimensional array, removal
 * and the index shifts it causes, copies, and error codes. Nothing here is solved, so each check
 * rests on how items are stored, such as constants moved into bounds and Index values kept in step
 * with the model.
 */
using System.Linq;
using Mindopt;
using Xunit;

public class ModelTests
{
    [Fact]
    public void VariablesWithColumnsAndInBulk()
    {
        using var model = Quiet.Model();
        var c = model.AddConstrs(2);
        var x = model.AddVar(0, 10, 1, MDO.CONTINUOUS, "x");
        // y enters both empty rows of c at once, with 3 in c[0] and 4 in c[1].
        var y = model.AddVar(-1, 1, 2, MDO.INTEGER, c, new[] { 3.0, 4.0 }, "y");
        var col = model.GetCol(y);
        Assert.Equal(2, col.Size);
        Assert.Same(c[1], col.GetConstr(1));
        Assert.Equal(4.0, col.GetCoeff(1));
        Assert.Equal(0, model.GetCol(x).Size);

        var bins = model.AddVars(2, MDO.BINARY);
        var arr = model.AddVars(new[] { 0.0, 1 }, new[] { 5.0, 6 }, new[] { 0.0, 0 }, null, new[] { "a", "b" });
        // Start 1 and length 2 take the second and third entries, so the two new variables get
        // lower bounds 1 and 2.
        var slice = model.AddVars(new[] { 0.0, 1, 2 }, new[] { 5.0, 6, 7 }, new[] { 0.0, 0, 0 }, null, null, 1, 2);
        var cols = new MDOColumn();
        cols.AddTerm(7, c[0]);
        // w's column puts 7 into c[0], which already holds y, so w sits at position 1 of that row.
        var withCols = model.AddVars(new[] { 0.0 }, new[] { 1.0 }, new[] { 0.0 }, new[] { 'C' }, new[] { "w" }, new[] { cols });
        // The count is 1 + 1 + 2 + 2 + 2 + 1 variables. IsInteger is 1 because y and the binaries
        // are integer.
        Assert.Equal(9, model.Get(MDO.IntAttr.NumVars));
        Assert.Equal('B', bins[1].Get(MDO.CharAttr.VType));
        Assert.Equal("b", arr[1].ToString());
        Assert.Equal(2.0, slice[1].Get(MDO.DoubleAttr.LB));
        Assert.Equal(7.0, model.GetRow(c[0]).GetCoeff(1));
        Assert.Same(withCols[0], model.GetVarByName("w"));
        Assert.Equal(1, model.Get(MDO.IntAttr.IsInteger));
    }

    [Fact]
    public void LinearConstraintsMoveTheirConstantsIntoTheBounds()
    {
        using var model = Quiet.Model();
        var x = model.AddVar(0, 10, 0, MDO.CONTINUOUS, "x");
        var y = model.AddVar(0, 10, 0, MDO.CONTINUOUS, "y");
        // The constant moves to the right: x + 2y + 1 <= 4 is stored as x + 2y <= 3 with no lower
        // side.
        var c1 = model.AddConstr(x + 2 * y + 1 <= 4, "c1");
        Assert.Equal(-MDO.INFINITY, c1.Get(MDO.DoubleAttr.LHS));
        Assert.Equal(3.0, c1.Get(MDO.DoubleAttr.RHS));
        Assert.Equal("x + 2 * y", model.GetRow(c1).ToString());
        // x + x > y - 2 is stored as 2x - y >= -2, so the two x terms merge into a coefficient of
        // 2.
        var c2 = model.AddConstr(x + x, '>', y - 2);
        Assert.Equal(-2.0, c2.Get(MDO.DoubleAttr.LHS));
        Assert.Equal(2.0, model.GetRow(c2).GetCoeff(0));
        // x + 3 in [0, 10] becomes x in [-3, 7].
        var c3 = model.AddRange(x + 3, 0, 10, "r");
        Assert.Equal(new[] { -3.0, 7.0 }, new[] { c3.Get(MDO.DoubleAttr.LHS), c3.Get(MDO.DoubleAttr.RHS) });
        // Start 1 and length 2 pick y >= 2 and x + y = 3; the '>' row keeps an infinite right
        // side, and '=' sets both sides to 3.
        var rows = model.AddConstrs(new MDOLinExpr[] { x, y, x + y }, new[] { '<', '>', '=' }, new[] { 1.0, 2, 3 }, 1, 2);
        Assert.Equal(2.0, rows[0].Get(MDO.DoubleAttr.LHS));
        Assert.Equal(MDO.INFINITY, rows[0].Get(MDO.DoubleAttr.RHS));
        Assert.Equal(3.0, rows[1].Get(MDO.DoubleAttr.LHS));
        var ranges = model.AddRanges(new MDOLinExpr[] { x - 1 }, new[] { 0.0 }, new[] { MDO.INFINITY });
        Assert.Equal(1.0, ranges[0].Get(MDO.DoubleAttr.LHS));
        Assert.Equal(MDO.INFINITY, ranges[0].Get(MDO.DoubleAttr.RHS));
        Assert.Equal(6, model.Get(MDO.IntAttr.NumConstrs));
        // A product of two variables is quadratic and can't form a linear constraint.
        Assert.Throws<System.ArgumentException>(() => model.AddConstr(x * y <= 1));
        // A copy that grew and then let go leaves the original's own next term in place.
        var a = x + y;
        var grown = new MDOLinExpr(a);
        grown.AddTerm(1, x);
        grown.Clear();
        a.AddTerm(5, y);
        // Terms are appended, not merged, so y appears twice.
        Assert.Equal("x + y + 5 * y", a.ToString());
    }

    [Fact]
    public void ObjectivesAreReadBack()
    {
        using var model = Quiet.Model();
        var x = model.AddVar(0, 10, 0, MDO.CONTINUOUS, "x");
        var y = model.AddVar(0, 10, 5, MDO.CONTINUOUS, "y");
        // The terms merge to 3x + 4, and this objective replaces the coefficient 5 that y was
        // given when it was added.
        model.SetObjective(x + 2 * x + 4, MDO.MAXIMIZE);
        Assert.Equal(-1, model.Get(MDO.IntAttr.ModelSense));
        var lin = Assert.IsType<MDOLinExpr>(model.GetObjective());
        Assert.Equal("3 * x + 4", lin.ToString());
        // Without a sense argument the maximize sense stays, and the constant 4 is gone from
        // ObjCon.
        model.SetObjective(x * y + y);
        var quad = Assert.IsType<MDOQuadExpr>(model.GetObjective());
        Assert.Equal("x * y + y", quad.ToString());
        Assert.Equal(-1, model.Get(MDO.IntAttr.ModelSense));
        Assert.Equal(0.0, model.Get(MDO.DoubleAttr.ObjCon));
    }

    [Fact]
    public void QuadraticConstraintsAreReadBack()
    {
        using var model = Quiet.Model();
        var x = model.AddVar(0, 10, 0, MDO.CONTINUOUS, "x");
        var y = model.AddVar(0, 10, 0, MDO.CONTINUOUS, "y");
        model.AddConstr(x <= y);
        // x*y and y*x merge into one term, 2xy, and x*x*2 is a second term, so the row has two
        // quadratic terms; the constant 1 moves right, giving 5 - 1 = 4.
        var q = model.AddQConstr(x * y + y * x + x * x * 2 + y + 1 <= 5, "q");
        Assert.Equal(1, q.Index);
        var row = model.GetQCRow(q);
        Assert.Equal(2, row.Size);
        Assert.Equal(2.0, row.GetCoeff(0));
        Assert.Equal(4.0, q.Get(MDO.DoubleAttr.QCRHS));
        Assert.Equal("y", row.LinExpr.ToString());
        Assert.Same(q, model.GetQConstrByName("q"));
        Assert.Null(model.GetQConstrByName("none"));
        Assert.Equal(1, model.Get(MDO.IntAttr.NumQConstrs));
        Assert.Equal(2, model.GetQConstrs().Length);
    }

    [Fact]
    public void PsdVariablesAndConstraintsAreReadBack()
    {
        using var model = Quiet.Model();
        var x = model.AddVar(0, 10, 0, MDO.CONTINUOUS, "x");
        var p = model.AddPsdVar(2, "P");
        // Q's objective matrix holds two nonzeros, and their indexes 0 and 3 are read back as
        // given.
        var q = model.AddPsdVar(new MDOMatrix(2, 2, 2, 0, new[] { 0, 3 }, new[] { 1.0, 2.0 }), "Q");
        Assert.Equal(2, q.Get(MDO.IntAttr.Dim));
        Assert.Equal(3, q.Get(MDO.MatAttr.PsdObj).Index(1));
        var eye = new MDOMatrix(2, 2, 2, 0, new[] { 0, 3 }, new[] { 1.0, 1.0 });
        // Two copies of P·eye, plus x, plus 1, equal to 3: the constant moves right, leaving
        // PsdCLHS = 3 - 1 = 2.
        var c = model.AddPsdConstr(new MDOPsdExpr(p, eye) + new MDOPsdExpr(p, eye) + x + 1, '=', 3, "trace");
        Assert.Equal(2.0, c.Get(MDO.DoubleAttr.PsdCLHS));
        Assert.Equal("trace", c.ToString());
        Assert.Equal(1, model.Get(MDO.IntAttr.NumPsdConstrs));
        // The new objective also clears Q's, which drops from two nonzeros to none.
        model.SetObjective(p * eye);
        Assert.Equal(2, p.Get(MDO.MatAttr.PsdObj).Nzs);
        Assert.Equal(0, q.Get(MDO.MatAttr.PsdObj).Nzs);
        Assert.Equal(2, model.GetPsdVars().Length);
    }

    [Fact]
    public void SosConstraintsAreReadBack()
    {
        using var model = Quiet.Model();
        var v = model.AddVars(3, MDO.CONTINUOUS);
        // The type-2 SOS covers only v[0] and v[2]; v[1] stays out.
        var sos = model.AddSOS(new[] { v[0], v[2] }, new[] { 1.0, 2.0 }, MDO.SOS_TYPE2);
        var value = model.GetSOS(sos);
        Assert.Equal(2, value.SosType);
        Assert.Same(v[2], value.Vars[1]);
        Assert.Equal(2.0, value.Weights[1]);
        Assert.Equal(1, model.Get(MDO.IntAttr.NumSOS));
        Assert.Single(model.GetSOSs());
        // 3 is not an SOS type the model accepts.
        var e = Assert.Throws<MDOException>(() => model.AddSOS(v, new[] { 1.0, 2, 3 }, 3));
        Assert.Equal(MDO.Error.MODEL_INVALID_SOS_TYPE, e.ErrorCode);
    }

    [Fact]
    public void IndicatorConstraintsAreReadBack()
    {
        using var model = Quiet.Model();
        var b = model.AddVar(0, 1, 0, MDO.BINARY, "b");
        var x = model.AddVar(0, 10, 0, MDO.CONTINUOUS, "x");
        // x + 2 <= 5 is stored as x <= 3, with the constant moved into Rhs.
        var g = model.AddGenConstrIndicator(b, 1, x + 2 <= 5, "ind");
        var ind = model.GetGenConstrIndicator(g);
        Assert.Same(b, ind.BinVar);
        Assert.Equal(1, ind.BinVal);
        Assert.Equal('<', ind.Sense);
        Assert.Equal(3.0, ind.Rhs);
        Assert.Equal("x", ind.Expr.ToString());
        Assert.Equal(MDO.GENCONSTR_INDICATOR, g.Get(MDO.IntAttr.GenConstrType));
        Assert.Equal("ind", g.Get(MDO.StringAttr.GenConstrName));
        // This form gives the expression, sense and right side separately and applies when b is 0.
        var g2 = model.AddGenConstrIndicator(b, 0, 1.0 * x, '>', 4);
        Assert.Equal(2, model.GetGenConstrs().Length);
        Assert.Equal('>', model.GetGenConstrIndicator(g2).Sense);
    }

    [Fact]
    public void RemovingRenumbersTheItemsAfter()
    {
        using var model = Quiet.Model();
        var v = model.AddVars(new[] { 0.0, 0, 0 }, new[] { 1.0, 1, 1 }, new[] { 0.0, 0, 0 }, null, new[] { "a", "b", "c" });
        var c = model.AddConstrs(new MDOLinExpr[] { v[0] + v[2], v[1] + v[2], 1.0 * v[2] }, new[] { '<', '<', '<' }, new[] { 1.0, 1, 1 }, new[] { "r0", "r1", "r2" });
        var q = model.AddQConstr(v[2] * v[2] <= 1, "q");
        var s = model.AddSOS(new[] { v[0], v[1] }, new[] { 1.0, 2 }, 1);
        var g = model.AddGenConstrIndicator(v[0], 1, v[1] <= v[2]);
        model.ChgCoeff(c[0], v[1], 5);
        // A zero coefficient takes a out of the row, leaving 5b + c.
        model.ChgCoeffs(new[] { c[0] }, new[] { v[0] }, new[] { 0.0 });
        Assert.Equal("5 * b + c", model.GetRow(c[0]).ToString());

        // Removing b shifts c down from index 2 to 1 and takes b out of rows and the SOS. It also
        // makes b's Index negative, so later use of b fails with MODEL_INVALID_COL_IDX.
        model.Remove(v[1]);
        Assert.Equal(-2, v[1].Index);
        Assert.Equal(1, v[2].Index);
        Assert.Equal("c", model.GetRow(c[0]).ToString());
        Assert.Same(v[2], model.GetVarByName("c"));
        Assert.Equal(new[] { v[0] }, model.GetSOS(s).Vars);
        // Removing r0 shifts r1 to index 0, and r0's name no longer resolves.
        model.Remove(c[0]);
        Assert.Equal(0, c[1].Index);
        Assert.Same(c[2], model.GetConstrByName("r2"));
        Assert.Null(model.GetConstrByName("r0"));
        model.Remove(q);
        // Removing the quadratic constraint leaves the two remaining linear rows counted.
        Assert.Equal(2, model.Get(MDO.IntAttr.NumConstrs));
        model.Remove(s);
        model.Remove(g);
        Assert.Equal(-1, g.Index);
        Assert.Equal(0, model.Get(MDO.IntAttr.NumSOS) + model.Get(MDO.IntAttr.NumGenConstrs));
        var e = Assert.Throws<MDOException>(() => v[1].Get(MDO.DoubleAttr.LB));
        Assert.Equal(MDO.Error.MODEL_INVALID_COL_IDX, e.ErrorCode);
        Assert.Equal(2, model.GetVars().Length);
        Assert.Equal(2, model.GetConstrs().Length);
    }

    [Fact]
    public void AttributesAsScalarsElementsAndArrays()
    {
        using var model = Quiet.Model();
        var v = model.AddVars(6, MDO.CONTINUOUS);
        model.Set(MDO.DoubleAttr.UB, v, new[] { 1.0, 2, 3, 4, 5, 6 });
        // Start 2 and length 2 read v[2] and v[3].
        Assert.Equal(new[] { 3.0, 4 }, model.Get(MDO.DoubleAttr.UB, v, 2, 2));
        var grid = new[,] { { v[0], v[1], v[2] }, { v[3], v[4], v[5] } };
        // Element [1, 2] of the grid is v[5], with upper bound 6.
        Assert.Equal(6.0, model.Get(MDO.DoubleAttr.UB, grid)[1, 2]);
        var cube = new MDOVar[2, 1, 2] { { { v[0], v[1] } }, { { v[2], v[3] } } };
        model.Set(MDO.CharAttr.VType, cube, new char[2, 1, 2] { { { 'I', 'C' } }, { { 'B', 'C' } } });
        // Element [1, 0, 0] is v[2], which the cube set to 'B'.
        Assert.Equal('B', model.Get(MDO.CharAttr.VType, cube)[1, 0, 0]);
        Assert.Equal(new[] { 'I', 'C', 'B' }, model.Get(MDO.CharAttr.VType, v, 0, 3));
        model.Set(MDO.StringAttr.VarName, grid, new[,] { { "a", "b", "c" }, { "d", "e", "f" } });
        // ColName reads the names set through VarName, and v[4] got "e" through the grid.
        Assert.Equal("e", model.Get(MDO.StringAttr.ColName, v)[4]);
        v[5].Set(MDO.DoubleAttr.Obj, 2);
        v[5].Set(MDO.CharAttr.VType, 'N');
        // From index 4, two values are read: v[4]'s 0 and v[5]'s 2.
        Assert.Equal(new[] { 0.0, 2.0 }, model.Get(MDO.DoubleAttr.Obj, v, 4, 2));
        Assert.Equal('N', v[5].Get(MDO.CharAttr.VType));

        var c = model.AddConstrs(2);
        model.Set(MDO.DoubleAttr.RHS, c, new[] { 7.0, 8 });
        model.Set(MDO.StringAttr.ConstrName, c, new[] { "r", "s" });
        Assert.Equal(new[] { 7.0, 8 }, model.Get(MDO.DoubleAttr.RHS, c));
        // RowName and ConstrName, ProbName and ModelName, and ObjCon and ObjConst each read the
        // same attribute.
        Assert.Equal("s", model.Get(MDO.StringAttr.RowName, c, 1, 1)[0]);
        model.Set(MDO.StringAttr.ModelName, "m");
        Assert.Equal("m", model.Get(MDO.StringAttr.ProbName));
        model.Set(MDO.DoubleAttr.ObjConst, 3);
        Assert.Equal(3.0, model.Get(MDO.DoubleAttr.ObjCon));
        // Both rows are still empty, so there are no nonzeros.
        Assert.Equal(0, model.Get(MDO.IntAttr.NumNZs));
    }

    [Fact]
    public void ACopyIsIndependent()
    {
        using var model = Quiet.Model();
        var x = model.AddVar(0, 1, 1, MDO.CONTINUOUS, "x");
        model.AddConstr(1.0 * x <= 1, "c");
        model.Set(MDO.IntParam.MIP_MaxNodes, 3);
        // The copy takes the variables, the named constraint and the model parameters; changes
        // made to it leave the original alone.
        using var copy = new MDOModel(model);
        copy.GetVars()[0].Set(MDO.DoubleAttr.UB, 5);
        copy.Set(MDO.IntParam.MIP_MaxNodes, 4);
        Assert.Equal(1.0, x.Get(MDO.DoubleAttr.UB));
        Assert.Equal(3, model.Get(MDO.IntParam.MIP_MaxNodes));
        Assert.Equal(3, new MDOModel(model).Get(MDO.IntParam.MIP_MaxNodes));
        Assert.Equal("c", copy.GetConstrs()[0].ToString());
    }

    [Fact]
    public void ErrorsCarryTheirCodes()
    {
        using var model = Quiet.Model();
        var x = model.AddVar(0, 1, 1, MDO.CONTINUOUS, null);
        Assert.Equal("C0", x.ToString());
        Assert.Equal(MDO.Error.NO_SOLN, Assert.Throws<MDOException>(() => x.Get(MDO.DoubleAttr.X)).ErrorCode);
        // Dim belongs to PSD variables, so asking the model for it is an invalid int attribute.
        Assert.Equal(MDO.Error.MODEL_INVALID_INT_ATTR, Assert.Throws<MDOException>(() => model.Get(MDO.IntAttr.Dim)).ErrorCode);
        // ObjVal is a model attribute and can't be read per variable.
        Assert.Equal(MDO.Error.MODEL_INVALID_REAL_ATTR, Assert.Throws<MDOException>(() => model.Get(MDO.DoubleAttr.ObjVal, new[] { x }, 0, 1)).ErrorCode);
        // LHS is a constraint attribute. Read through x it looks up row 0, and the model has no
        // rows.
        var e = Assert.Throws<MDOException>(() => model.Get(MDO.DoubleAttr.LHS, new[] { x }));
        Assert.Equal(MDO.Error.MODEL_INVALID_ROW_IDX, e.ErrorCode);
        Assert.Equal("Constraint index out of range.", e.Message);
        Assert.Equal(MDO.Error.MODEL_INVALID_INDICATOR_COL_IDX, Assert.Throws<MDOException>(() =>
            model.AddGenConstrIndicator(new MDOModel(model).AddVar(0, 1, 0, 'B', "b"), 1, 1.0 * x <= 1)).ErrorCode);
    }
}
