/*
 * Checks that CustomParameters reads the same two named values whether it is built from an
 * InstallContext's Parameters or from a saved-state dictionary, and that a key missing from either
 * source reads as null instead of throwing. Both sources are filled by the names in
 * CustomParameters.Keys.
 */
using System.Collections;
using System.Configuration.Install;
using OrbitReader20.Install;
using Xunit;

public class CustomParametersTests
{
    [Fact]
    public void ReadsBothParametersFromTheContextAndFromSavedState()
    {
        var context = new InstallContext();
        context.Parameters[CustomParameters.Keys.MyCustomParameter] = "first";
        context.Parameters[CustomParameters.Keys.MyOtherCustomParameter] = "second";
        var savedState = new Hashtable
        {
            { CustomParameters.Keys.MyCustomParameter, "first" },
            { CustomParameters.Keys.MyOtherCustomParameter, "second" },
        };

        // Both constructors go through the same loop, so one pair of assertions covers the context
        // path and the saved-state path alike.
        foreach (var parameters in new[] { new CustomParameters(context), new CustomParameters(savedState) })
        {
            Assert.Equal("first", parameters.MyCustomParameter);
            Assert.Equal("second", parameters.MyOtherCustomParameter);
        }
    }

    [Fact]
    public void AnAbsentKeyGivesNull()
    {
        var context = new InstallContext();
        context.Parameters[CustomParameters.Keys.MyCustomParameter] = "first";
        var savedState = new Hashtable { { CustomParameters.Keys.MyOtherCustomParameter, "second" } };

        // Each source holds only the other key: the context has just MyCustomParameter and the
        // saved state just MyOtherCustomParameter, so both lookups miss.
        Assert.Null(new CustomParameters(context).MyOtherCustomParameter);
        Assert.Null(new CustomParameters(savedState).MyCustomParameter);
    }
}
