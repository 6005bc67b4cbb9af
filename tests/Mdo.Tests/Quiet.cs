using Mindopt;

static class Quiet
{
    // A model whose solves print nothing.
    public static MDOModel Model()
    {
        var env = new MDOEnv();
        env.Set(MDO.IntParam.OutputFlag, 0);
        return new MDOModel(env);
    }
}
