using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void ReaderSceneStartsAgainstTheBackend()
	{
		using (var h = new Harness("reader"))
		{
			h.Frames(1f);
			Assert.NotNull(GameObject.Find("ComicServer"));
			Assert.True(ComicServer.instance.isClient);
		}
	}
}
