// Rules that the compile-gap mends touch: the merged CardData read from XML, and the one-argument IsBlocked.
using System.IO;

public class CompileGapTests
{
	[Fact]
	public void CardLoadReadsTheCardsXmlIntoTheMergedCardData()
	{
		string resources = EngineHost.ResourcesPath;
		EngineHost.Reset();
		EngineHost.ResourcesPath = Directory.CreateTempSubdirectory().FullName;
		File.WriteAllText(Path.Combine(EngineHost.ResourcesPath, "Cards.xml"), "<ArrayOfCardData><CardData><id>T1</id><division>7</division>"
			+ "<cohesion>4</cohesion><entryPoint><x>2</x><y>3</y></entryPoint><armor>2</armor><mechanized>true</mechanized>"
			+ "<isAllied>true</isAllied></CardData></ArrayOfCardData>");
		try
		{
			CardLoad load = new GameObject("CardLoad").AddComponent<CardLoad>();
			EngineHost.Frame();
			CardData card = Assert.Single(load.cardList);
			Assert.Equal(("T1", 7, 4, 2, true, true), (card.id, card.division, card.cohesion, card.armor, card.mechanized, card.isAllied));
			Assert.Equal(new Vector2(2, 3), card.entryPoint);
		}
		finally
		{
			EngineHost.ResourcesPath = resources;
		}
	}

	[Fact]
	public void AUnitMayMoveIntoAnEmptyAdjacentArea()
	{
		Play.Scene("Game");
		Host.Act("tap Objectives");
		Host.Settle(120);
		Nuts_GridPosition[] grids = Object.FindObjectOfType<GameGridManager>().grids.ToArray();
		Card card = grids.SelectMany(g => g.gridPosition.cards.OfType<Card>()).First(c => c.isUnit && c.data.isAllied);
		Nuts_GridPosition from = card.GetNutsGrid();
		Nuts_GridPosition empty = new[] { from.gridAbove, from.gridBelow, from.gridLeft, from.gridRight }
			.First(g => Nuts_GridPosition.GridIsValid(g) && !g.gridPosition.cards.OfType<Card>().Any());
		Assert.False(empty.IsBlocked(card));
	}
}
