using System;
using Mindopt;

// A small knapsack: pick whole items of the given values and weights within a capacity of 10.
using var env = new MDOEnv();
env.Set(MDO.IntParam.OutputFlag, 0);
using var model = new MDOModel(env);
double[] value = { 6, 5, 8, 4 }, weight = { 5, 4, 6, 3 };
var take = model.AddVars(4, MDO.BINARY);
var load = new MDOLinExpr();
var total = new MDOLinExpr();
for (int i = 0; i < take.Length; ++i)
{
    load.AddTerm(weight[i], take[i]);
    total.AddTerm(value[i], take[i]);
}
model.AddConstr(load <= 10, "capacity");
model.SetObjective(total, MDO.MAXIMIZE);
model.Optimize();
Console.WriteLine($"Objective: {model.Get(MDO.DoubleAttr.ObjVal)}");
foreach (var item in take) Console.WriteLine($"{item} = {item.Get(MDO.DoubleAttr.X)}");
