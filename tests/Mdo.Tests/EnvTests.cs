/*
 * Checks int, double and string environment parameters: setting and reading them, their info
 * arrays, and writing, resetting and reading them back from a parameter file. It also covers log
 * output, deferred start, error codes and messages, and the fact that a model holds its own
 * parameter copy. Each test makes its own environment, mostly with a temporary log file passed to
 * the constructor.
 */
using System.IO;
using Mindopt;
using Xunit;

public class EnvTests
{
    [Fact]
    public void ParametersOfEachTypeRoundTripThroughAFile()
    {
        string log = Path.GetTempFileName();
        using var env = new MDOEnv(log);
        Assert.Equal(log, env.Get(MDO.StringParam.LogFile));
        env.Set(MDO.IntParam.Presolve, 1);
        env.Set(MDO.DoubleParam.MaxTime, 5.5);
        env.Set(MDO.StringParam.LogFile, log + ".2");
        Assert.Equal(1, env.Get(MDO.IntParam.Presolve));
        Assert.Equal(5.5, env.Get(MDO.DoubleParam.MaxTime));

        // Each GetParamInfo call fills the array passed in; only the slots asserted here are
        // pinned.
        var iinfo = new int[4];
        env.GetParamInfo(MDO.IntParam.OutputFlag, iinfo);
        Assert.Equal(new[] { 0, 0, 1, 1 }, iinfo);
        var dinfo = new double[4];
        env.GetParamInfo(MDO.DoubleParam.MIP_GapRel, dinfo);
        Assert.Equal(1e-4, dinfo[3]);
        var sinfo = new string[2];
        env.GetParamInfo(MDO.StringParam.LogFile, sinfo);
        Assert.Equal("string", sinfo[0]);

        string prm = log + ".prm";
        env.WriteParams(prm);
        // Reset returns Presolve to its default of -1, but LogFile goes back to the file given to
        // the constructor, not the ".2" name set later.
        env.ResetParams();
        Assert.Equal(-1, env.Get(MDO.IntParam.Presolve));
        Assert.Equal(log, env.Get(MDO.StringParam.LogFile));
        env.ReadParams(prm);
        Assert.Equal(1, env.Get(MDO.IntParam.Presolve));
        Assert.Equal(5.5, env.Get(MDO.DoubleParam.MaxTime));
        Assert.Equal(log + ".2", env.Get(MDO.StringParam.LogFile));
    }

    [Fact]
    public void MessagesReachTheLogFileOnlyWithOutput()
    {
        string log = Path.GetTempFileName();
        using var env = new MDOEnv(log);
        // With console output off, the log file is the only place a message can appear, so the
        // file alone shows whether OutputFlag let it through.
        env.Set(MDO.IntParam.LogToConsole, 0);
        env.Message("first line");
        env.Set(MDO.IntParam.OutputFlag, 0);
        env.Message("second line");
        string text = File.ReadAllText(log);
        Assert.Contains("first line", text);
        Assert.DoesNotContain("second line", text);
    }

    [Fact]
    public void AnEmptyEnvironmentMakesModelsOnceStarted()
    {
        // An environment built with true is not started, and a model can't be made from it until
        // Start is called.
        using var env = new MDOEnv(true);
        var e = Assert.Throws<MDOException>(() => new MDOModel(env));
        Assert.Equal(MDO.Error.INVALID_ARGUMENT, e.ErrorCode);
        env.Start();
        using var model = new MDOModel(env);
        Assert.Equal(0, model.Get(MDO.IntAttr.NumVars));
    }

    [Fact]
    public void FailuresThrowTheCodeAndItsExplanation()
    {
        using var env = new MDOEnv();
        var e = Assert.Throws<MDOException>(() => env.Set(MDO.IntParam.OutputFlag, 5));
        Assert.Equal(MDO.Error.PARAM_SET_ERROR, e.ErrorCode);
        Assert.Equal("Failed to set the parameter.", e.Message);
        // ErrorMsg on the environment keeps the text of the last failure.
        Assert.Equal(e.Message, env.ErrorMsg);
        e = Assert.Throws<MDOException>(() => env.ReadParams("/nonexistent/file.prm"));
        Assert.Equal(MDO.Error.FILE_READ_ERROR, e.ErrorCode);
    }

    [Fact]
    public void AModelKeepsItsOwnParametersAfterTheEnvironmentIsFreed()
    {
        // These are not declared with using, because the environment has to be disposed before the
        // model to show that the model's parameters survive it.
        var env = new MDOEnv();
        var model = new MDOModel(env);
        model.Set(MDO.IntParam.MIP_MaxNodes, 7);
        model.Set(MDO.DoubleParam.MIP_GapAbs, 0.5);
        model.Set(MDO.StringParam.LogFile, "model.log");
        // Parameters set on the model don't flow back to the environment, which still has the
        // default.
        Assert.Equal(-1, env.Get(MDO.IntParam.MIP_MaxNodes));
        env.Dispose();
        Assert.Equal(7, model.Get(MDO.IntParam.MIP_MaxNodes));
        Assert.Equal(0.5, model.Get(MDO.DoubleParam.MIP_GapAbs));
        Assert.Equal("model.log", model.Get(MDO.StringParam.LogFile));
        model.Dispose();
    }
}
