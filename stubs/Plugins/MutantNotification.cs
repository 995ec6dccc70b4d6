// Stand-in for the device's local notifications: keeps the scheduled list for the host to read.
using System;
using System.Collections.Generic;

static public class MutantNotification {

	public class MTNotification {
		public DateTime fireDate;
		public string alertAction;
		public string alertBody;
	}

	static public List<MTNotification> scheduled = new List<MTNotification>();

	static public void ScheduleLocalNotification(MTNotification n) {
		scheduled.Add(n);
	}

	static public void CancelAllLocalNotifications() {
		scheduled.Clear();
	}
}
