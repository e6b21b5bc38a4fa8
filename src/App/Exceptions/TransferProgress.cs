namespace App.Exceptions {
	/// <summary>
	///   The expected size of a transfer in one direction, and the percentage done.
	/// </summary>
	internal sealed class TransferProgress {
		internal long total = 0;

		public int Percent(long done) {
			if (total <= 0) return 0;
			// 0 without a total and capped at 100: 50 of 200 gives 25.
			return (int)System.Math.Min(100, done * 100 / total);
		}
	}
}
