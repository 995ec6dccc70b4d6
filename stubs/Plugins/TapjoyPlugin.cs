// Stand-in for the offer-wall ads SDK: keeps a balance of points and answers through its events at once.
using System;
using System.Collections.Generic;

public enum TapjoyViewType { OFFERWALL }

#pragma warning disable 0067 // events the stand-in never raises
static public class TapjoyPlugin {

	static public event Action<int> getTapPointsSucceeded;
	static public event Action getTapPointsFailed;
	static public event Action<int> spendTapPointsSucceeded;
	static public event Action spendTapPointsFailed;
	static public event Action<int> tapPointsEarned;
	static public event Action<TapjoyViewType> viewOpened;
	static public event Action<TapjoyViewType> viewClosed;
	static public event Action showOffersFailed;

	static int balance = 0;

	// Stand-in only: a test credits points.
	static public void AwardTapPoints(int points) {
		balance += points;
	}

	/// <summary>
	/// Connects to nothing and makes no request, unlike the real SDK; points live only in the local
	/// balance.
	/// </summary>
	static public void RequestTapjoyConnect(string id, string key, Dictionary<string, object> flags) {}

	static public void ShowOffers() {
		if (viewOpened != null) viewOpened(TapjoyViewType.OFFERWALL);
	}

	static public void GetTapPoints() {
		if (getTapPointsSucceeded != null) getTapPointsSucceeded(balance);
	}

	/// <summary>
	/// Answers at once from the local balance, where the real SDK asks its server and raises these
	/// events later.
	/// </summary>
	static public void SpendTapPoints(int points) {
		if (points <= balance) {
			balance -= points;
			if (spendTapPointsSucceeded != null) spendTapPointsSucceeded(points);
		} else if (spendTapPointsFailed != null) spendTapPointsFailed();
	}

	static public void AppPause() {}

	static public void AppResume() {}
}
