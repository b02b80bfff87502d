// The intro, the menus and the more-games page as the start builds them, played through the user's acts, and the rules
// those jobs rest on. Each test leaves the setup choices (statics carried into the Game scene) and the proxy as it found them.
using System.Net;
using System.Net.Http;
using System.Reflection;

public class MenuTests : GameTest
{
	readonly IWebProxy proxy = HttpClient.DefaultProxy;

	public override void Dispose()
	{
		base.Dispose();
		GameSetupData.setupPlayAsSouth = GameSetupData.randomiseAxisSetup = false;
		GameSetupData.setupPlayAsNorth = true;
		HttpClient.DefaultProxy = WebRequest.DefaultWebProxy = proxy;
	}

	static bool Shown(string name)
	{
		return GameObject.Find(name) != null;
	}

	static string Scene
	{
		get { return Host.Levels[Application.loadedLevel]; }
	}

	// The intro movie plays on the stand-in clock, then the next level (the menus) loads; Skip cuts it short.
	[Fact]
	public void IntroPlaysThenTheMenusComeUpAndSkipEndsItEarly()
	{
		Play.Scene("Intro");
		Assert.Equal("Menus", Scene);
		Assert.True(Time.time >= 3f);

		EngineHost.Reset();
		Host.Load("Intro");
		EngineHost.Frame();
		Act("tap Skip");
		Assert.Equal("Menus", Scene);
		Assert.True(Time.time < 1f);
	}

	// A new game; the first side choice plays the tutorial instead (and stores that it did), the second opens the
	// side panel; as Axis the game deals and asks for the start units column by column. A randomised start places them.
	[Fact]
	public void NewGameAsAxisPlaysTheTutorialOnceThenDealsAndAsksForTheStartUnits()
	{
		Play.Scene("Menus");
		Act("tap New Game");
		Act("tap South");
		Act("tap Next");
		Assert.True(ES2.Load<bool>("tutorialPlayed"));
		Assert.Equal("Videos/Encirclement.mp4", Handheld.LastMoviePlayed);
		Assert.True(Shown("Map Choice"));
		Act("tap Next");
		Assert.True(Shown("Side Choice"));
		Act("tap Axis");
		Act("tap Start Game");
		Assert.Equal("Game", Scene);
		Assert.True(UnityEngine.Object.FindObjectOfType<MusicManager>() != null);
		Act("tap Objectives");
		GameSetupManager setup = UnityEngine.Object.FindObjectOfType<GameSetupManager>();
		Assert.True(setup.panel.activeSelf);
		Assert.Equal("CHOOSE START UNITS\nCOLUMN A", setup.titleLabel.text);

		Host.Load("Menus");
		Host.Settle();
		Act("tap New Game");
		Act("tap Next");
		Act("tap Axis");
		Act("tap Randomised Start");
		Act("tap Objectives");
		Assert.Equal(new[] { 5, 5, 5 }, Board.grids.Skip(3).Take(3).Select(a => a.gridPosition.cards.Count));
		Act("tap Next");
		Assert.Equal(Phase.GERMAN_DRAW_AND_REINFORCEMENT, Gpm.phase);
	}

	// The map radio buttons (the full map plays both halves) and the side cards set the choices carried into the
	// game; a held tooltip shows.
	[Fact]
	public void MapAndSideChoiceSetTheGameSetup()
	{
		Play.Scene("Menus");
		ES2.Save(true, "tutorialPlayed");
		Act("tap New Game");
		Act("tap South");
		Assert.True(GameSetupData.setupPlayAsSouth && !GameSetupData.setupPlayAsNorth);
		Assert.Equal("menu_option_radiobutton_on", GameObject.Find("South").GetComponent<UISprite>().spriteName);
		Act("tap Full");
		Assert.True(GameSetupData.setupPlayAsSouth && GameSetupData.setupPlayAsNorth);
		Act("tap Next");
		Assert.True(Shown("Start") && !Shown("Start Choices"));
		Act("tap Axis");
		Assert.True(GameSetupData.setupAlliedAI);
		Assert.Equal("playing as: germany", GameObject.Find("playingAsLabel").GetComponent<UILabel>().text);
		Assert.True(Shown("Start Choices") && !Shown("Start"));
		Assert.Equal(Color.gray, GameObject.Find("Allied").GetComponent<UISprite>().color);
		Act("press Axis Info");
		Assert.True(Shown("Axis Tooltip"));
		Act("release Axis Info");
		Assert.False(Shown("Axis Tooltip"));
		Act("tap Allied");
		Assert.False(GameSetupData.setupAlliedAI);
	}

	// A help video plays through the handheld player, the help pages turn, and the rules sections fill their labels.
	[Fact]
	public void HelpVideosPagesAndRulesText()
	{
		Play.Scene("Menus");
		Act("tap Help");
		Act("tap Supply Video");
		Assert.Equal("Videos/Supply.mp4", Handheld.LastMoviePlayed);
		Assert.False(Shown("Left"));
		Act("tap Right");
		Assert.Equal("Help Page 2", GameObject.Find("Page").GetComponent<UI2DSprite>().sprite2D.name);
		Assert.True(Shown("Left"));
		Act("tap Right");
		Act("tap Right");
		Act("tap Right");
		Assert.False(Shown("Right"));
		Act("tap Rules");
		UILabel[] sections = Enumerable.Range(1, 15).Select(i => GameObject.Find("Section " + i).GetComponent<UILabel>()).ToArray();
		Assert.StartsWith("\n[b]1.0 Introduction[/b]", sections[0].text);
		Assert.All(sections, s => Assert.Contains("[b]", s.text));
		Assert.Equal(510, sections[14].width);
	}

	// In the game: the phase hint follows the phase, the phase help shows while held, and the pause screen opens the help
	// and from there the rules.
	[Fact]
	public void InGameHelpFollowsThePhaseAndThePauseScreenOpensHelpAndRules()
	{
		Play.Scene("Game");
		Act("tap Objectives");
		UILabel hint = GameObject.Find("Instruction").GetComponent<UILabel>();
		Assert.Equal("View your cards by clicking on the bottom left.", hint.text);
		Act("press Phase Help");
		Assert.StartsWith("American side draws 7 cards", GameObject.Find("Phase Help Text").GetComponent<UILabel>().text);
		Act("release Phase Help");
		Assert.False(Shown("Phase Help Tooltip"));
		Act("tap Next");
		Assert.Equal("Opponents turn, you may play any valid event cards during this phase.", hint.text);
		Act("tap Pause");
		Act("tap Help");
		Assert.True(Shown("Help") && !Shown("Pause Screen"));
		Act("tap Rules");
		Assert.True(Shown("Section 15") && !Shown("Help"));
	}

	// More games shows the page (sku in its url; on a 1280 x 720 screen the top 16 % left to the toolbar) when the
	// connection probe passes, hides and shows it again on a tap; a link that leaves the more-games pages opens in the
	// browser, the others stay in the view; Back returns to the menus; with no connection the connection problem panel
	// shows instead. Quit ends.
	[Fact]
	public void MoreGamesShowsThePageAndBackReturnsToTheMenus()
	{
		int port = 20000 + new System.Random().Next(20000);
		MethodInfo server = Assembly.Load("LicenceServer").GetType("Program").GetMethod("Main", BindingFlags.Public | BindingFlags.Static);
		server.Invoke(null, new object[] { new[] { port.ToString() } });
		HttpClient.DefaultProxy = WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);

		Play.Scene("Menus");
		Act("tap More Games");
		UniWebView view = UnityEngine.Object.FindObjectOfType<UniWebView>();
		Assert.Equal("http://www.vendor.example/more-games/?sku=0", view.url);
		Assert.True(view.isVisible && !Shown("Connection Problem"));
		Assert.Equal(new UniWebViewEdgeInsets(116, 5, 5, 5), view.insets);
		Act("tap Toggle Page");
		Assert.False(view.isVisible);
		Act("tap Toggle Page");
		Assert.True(view.isVisible);
		Act("type http://www.vendor.example/more-games/page2");
		Act("type http://store.example/game");
		Assert.Equal(new[] { "http://store.example/game" }, EngineHost.OpenedUrls);
		Act("tap Back");
		Assert.Equal("Menus", Scene);
		Assert.True(Shown("Main Menu"));

		HttpClient.DefaultProxy = WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
		Act("tap More Games");
		Assert.True(Shown("Connection Problem"));
		Assert.False(UnityEngine.Object.FindObjectOfType<UniWebView>().isVisible);
		Act("tap Back");
		Act("tap Quit");
		Assert.True(EngineHost.QuitRequested);
	}
}
