/*
 * A plan date: a DateTime plus its DateType, which Clone copies together into a new instance.
 */
using System;

namespace PGui {
	public class Date {
		public DateTime DateTime;

		public DateType DateType = DateType.Date;

		public Date() { }

		public Date(DateTime date) {
			DateTime = date;
		}

		public Date Clone() {
			Date newDate = new Date(DateTime);
			newDate.DateType = this.DateType;
			return newDate;
		}

	}
}
