using System.Collections;
using LitJson;
using UnityEngine;
using Xunit;

public class ComicServerTests
{
	static void Call(Harness h, IEnumerator request, System.Func<JsonData> reply)
	{
		bool done = false;
		ComicServer.instance.StartCoroutine(Whole(request, () => done = true));
		h.Until(() => done && reply() != null, "the whole request and its reply");
	}

	static IEnumerator Whole(IEnumerator request, System.Action done)
	{
		yield return request;
		done();
	}

	[Fact]
	public void SignUpThenSignInGivesUidAndSessionKey()
	{
		using (var h = new Harness("reader"))
		{
			JsonData up = null, taken = null, signIn = null, wrong = null;
			Call(h, ComicServer.instance.SignUp("reader01", "secret99", r => up = r), () => up);
			Assert.Equal("Success", up["Status"].ToString());
			Call(h, ComicServer.instance.SignUp("reader01", "secret99", r => taken = r), () => taken);
			Assert.NotEqual("Success", taken["Status"].ToString());

			Call(h, ComicServer.instance.SignIn("reader01", "secret99", r => signIn = r), () => signIn);
			Assert.Equal("Success", signIn["Status"].ToString());
			Assert.False(string.IsNullOrEmpty(signIn["UID"].ToString()));
			Assert.Equal(32, signIn["Key"].ToString().Length);
			Assert.Equal(16, signIn["IV"].ToString().Length);

			Call(h, ComicServer.instance.SignIn("reader01", "wrong999", r => wrong = r), () => wrong);
			Assert.Equal("Failed", wrong["Status"].ToString());
		}
	}

	[Fact]
	public void QueryVersionReadsThePortalReplyThroughXmlParser()
	{
		using (var h = new Harness("reader"))
		{
			bool? same = null, other = null;
			ComicServer.instance.StartCoroutine(ComicServer.instance.QueryVersion(r => same = r));
			h.Until(() => same != null, "QueryVersion");
			Assert.True(same);

			ComicServer.instance.Version = "0.9";
			ComicServer.instance.StartCoroutine(ComicServer.instance.QueryVersion(r => other = r));
			h.Until(() => other != null, "QueryVersion with an old version");
			Assert.False(other);
		}
	}
}
