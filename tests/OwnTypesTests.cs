// Tests of the game's own types written for issues 7 and 9 (interface actions, the Table/TableEntry partials).
using System;
using System.Reflection;
using Battleship.Data;
using Battleship.GameLogic.Player;
using Battleship.UI;
using Battleship.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class OwnTypesTests : IDisposable
{
	public OwnTypesTests() { EngineLoop.Reset(); }

	public void Dispose() { EngineLoop.Reset(); }

	static void Set(Type declaring, object target, string field, object value)
	{
		declaring.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}

	[Fact]
	public void InterfaceActionsSixToNineteenAreTheSpecialAbilities()
	{
		Assert.Equal(20, Enum.GetValues(typeof(EInterfaceAction)).Length);
		for (int i = 6; i < 20; i++)
		{
			GamePlayer.EState state = PlayerLogic.InterfaceActionToState((EInterfaceAction)i);
			Assert.NotEqual(GamePlayer.EState.SingleShot, state);
			Assert.NotEqual("", PlayerLogic.StateToActionTypeId(state));
		}
	}

	[Fact]
	public void OverallTablePutsHeaderRowsUnderTheHeaderAndKeepsPrefabLabelOrder()
	{
		var prefab = new GameObject("entry");
		prefab.AddComponent<Image>();
		for (int i = 0; i < 3; i++)
			new GameObject("label" + i).AddComponent<TextMeshProUGUI>().transform.SetParent(prefab.transform);
		var entryPrefab = prefab.AddComponent<OverallTableEntry>();
		// The prefab names its labels in another order than its children.
		var labels = prefab.GetComponentsInChildren<TextMeshProUGUI>();
		Set(typeof(TableEntry), entryPrefab, "m_EntryLabels", new[] { labels[2], labels[1], labels[0] });

		var table = new GameObject("table").AddComponent<OverallTable>();
		var header = new GameObject("header").transform;
		var body = new GameObject("body").transform;
		Set(typeof(OverallTable), table, "m_TableEntryPrefab", entryPrefab);
		Set(typeof(Table<OverallTableEntry>), table, "m_TableHeader", header);
		Set(typeof(Table<OverallTableEntry>), table, "m_TableBody", body);

		table.AddEntry(true, "Classic", "VS", "Commanders");
		table.AddEntry(false, "120", "Best score", "90");

		Assert.Equal(1, header.childCount);
		Assert.Equal(1, body.childCount);
		Transform row = body.GetChild(0);
		Assert.Equal("120", row.GetChild(2).GetComponent<TextMeshProUGUI>().text);
		Assert.Equal("90", row.GetChild(0).GetComponent<TextMeshProUGUI>().text);
	}

	[Fact]
	public void PlayerStatsEntryWithoutPrefabLabelsReadsThemFromItsChildren()
	{
		var go = new GameObject("entry");
		go.AddComponent<Image>();
		go.AddComponent<LayoutElement>();
		for (int i = 0; i < 2; i++)
			new GameObject("label" + i).AddComponent<TextMeshProUGUI>().transform.SetParent(go.transform);
		var icon = new GameObject("icon").AddComponent<Image>();
		icon.transform.SetParent(go.transform);
		var entry = go.AddComponent<PlayerStatsTableEntry>();
		Set(typeof(PlayerStatsTableEntry), entry, "m_EntryIcon", icon);

		entry.Init("Games played", "12");
		entry.SetIcon(null);
		entry.SetEntryStyle(0, false);

		Assert.Equal("Games played", go.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text);
		Assert.Equal("12", go.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text);
		Assert.Equal(62f, go.GetComponent<LayoutElement>().preferredHeight);
	}
}
