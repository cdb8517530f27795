using Xunit;

namespace TTW1.Tests
{
    public class StartTests
    {
        public StartTests()
        {
            App.Start();
        }

        [Fact]
        public void J1_starts_with_the_language_page_when_no_language_is_saved()
        {
            App.Mark();
            Assert.Contains("page: open " + App.WebRoot + "language.html", App.StartOutput);
            Assert.Equal(800, App.Form.Width);
        }
    }
}
