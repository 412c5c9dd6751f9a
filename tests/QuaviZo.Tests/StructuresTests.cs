namespace QuaviZo.Tests;

public class StructuresTests
{
    [Fact]
    public void Placeholder() { }
}
