using Xunit;

namespace ValleTo.Tests.Start
{
    /// <summary>
    /// The device stand-in is one phone per process: tests that start the app on it ([Collection("Phone")]) run one
    /// at a time.
    /// </summary>
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection
    {
    }
}
