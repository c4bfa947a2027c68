/*
 * Caches the string forms of integers, percentages and mm:ss times in lookup arrays that Init
 * fills once. The getters then return existing string instances for common values and build new
 * strings only outside the cached ranges. Every array stays full of nulls until Init has run, so
 * lookups before that return null.
 */
using UnityEngine;

namespace Chiji.Gameplay.Utilities
{
	public class NumericStringManager : Singleton<NumericStringManager>
	{
		private const string percentageMark = "%";
		private const string negativeMark = "-";
		private const string zero = "0";
		private const string timeMark = ":";
		private const string dotPercentageFormat = "{0}.{1}%";

		/// <summary>
		/// Index i holds i.ToString() for 0 to 65535. The negative table holds "-" followed by the
		/// same digits.
		/// </summary>
		private string[] positiveStrs = new string[65536];
		private string[] negativeStrs = new string[65536];
		private string[] percentageStrs = new string[101];
		/// <summary>
		/// Index i renders as i/10, a point, i%10 and "%", so 123 becomes "12.3%", covering 0.0% to
		/// 100.0%.
		/// </summary>
		private string[] percentageStrs1 = new string[1001];
		/// <summary>
		/// Index i renders with two decimals through GetFixNum padding, so 1234 becomes "12.34%"
		/// and 5 becomes "0.05%".
		/// </summary>
		private string[] percentageStrs2 = new string[10001];
		/// <summary>
		/// Two-digit zero-padded strings from "00" to "99", used for decimal parts and both time
		/// fields.
		/// </summary>
		private string[] tensStrs = new string[100];
		/// <summary>
		/// One entry per second below one hour, so 125 becomes "02:05".
		/// </summary>
		private string[] timeStrs = new string[3600];

		public NumericStringManager()
		{
			
		}

		public override void Init()
		{
			int length = positiveStrs.Length;
			for (int i = 0; i < length; i++)
			{
				string value = i.ToString();
				positiveStrs[i] = value;
				negativeStrs[i] = NumericStringManager.negativeMark + value;
			}

			length = percentageStrs.Length;
			for (int i = 0; i < length; i++)
			{
				// Builds on the cached digit strings, so entry 45 becomes "45%".
				percentageStrs[i] = positiveStrs[i] + NumericStringManager.percentageMark;
			}

			length = percentageStrs1.Length;
			for (int i = 0; i < length; i++)
			{
				int n1 = i / 10;
				int n2 = i % 10;
				percentageStrs1[i] = string.Format(NumericStringManager.dotPercentageFormat,positiveStrs[n1],positiveStrs[n2]);
			}

			length = percentageStrs2.Length;
			for (int i = 0; i < length; i++)
			{
				int n1 = i / 100;
				int n2 = i % 100;
				percentageStrs2[i] = string.Format(NumericStringManager.dotPercentageFormat,positiveStrs[n1],GetFixNum(n2, 10));
			}

			length = tensStrs.Length;
			for (int i = 0; i < length; i++)
			{
				tensStrs[i] = GetFixNum(i, 10);
			}

			length = timeStrs.Length;
			for (int i = 0; i < length; i++)
			{
				// Seconds go to n1 and minutes to n2, and the string is written minutes first.
				int n1 = i % 60;
				int n2 = i / 60;
				timeStrs[i] = tensStrs[n2] + timeMark + tensStrs[n1];
			}
		}

		public string GetNumber(int num)
		{
			if (num >= positiveStrs.Length || num <= -NumericStringManager.negativeMark.Length)
			{
				return num.ToString();
			}
			else if (num >= 0)
			{
				return positiveStrs[num];
			}
			else
			{
				return negativeStrs[-num];
			}
		}

		public string GetPercentage(float value)
		{
			// The cast truncates toward zero: 0.456 gives 45 and "45%", while 1.5 gives 150, takes
			// the fallback and returns "150%".
			int n = (int)(value*100f);
			if (n > 100 || n < 0)
			{
				return GetNumber(n) + percentageMark;
			}
			else
			{
				return percentageStrs[n];
			}
		}

		public string GetPercentage1(float value)
		{
			int n = (int)(value*1000f);
			if (n > 100 || n < 0)
			{
				// Fallback example: 0.5 gives n = 500, then "50" and "0", so "50.0%". Mathf.Abs
				// keeps the digit after the point unsigned.
				return string.Format(NumericStringManager.dotPercentageFormat,GetNumber(n/10),positiveStrs[Mathf.Abs(n%10)]);
			}
			else
			{
				return percentageStrs1[n];
			}
		}

		public string GetPercentage2(float value)
		{
			int n = (int)(value*10000f);
			if (n > 100 || n < 0)
			{
				return string.Format(NumericStringManager.dotPercentageFormat,GetNumber(n/100),tensStrs[Mathf.Abs(n%100)]);
			}
			else
			{
				return percentageStrs2[n];
			}
		}

		public string GetTime(int n)
		{
			// Input is a count of seconds, and negative input yields an empty string.
			if(n < 0){
				return string.Empty;
			}

			if (n < timeStrs.Length)
			{
				return timeStrs[n];
			}
			else
			{
				int n1 = n % 60;
				int n2 = n / 60;
				if (n1 < 60 && n2 < 60)
				{
					return tensStrs[n2] + timeMark + tensStrs[n1];
				}
				else
				{
					// Minutes are not carried into hours, so 3725 seconds gives "62:05".
					return GetFixNum(n2, 10) + timeMark + GetFixNum(n1, 10);
				}
			}
		}

		private string GetFixNum(int n,int p)
		{
			// Pads with one leading zero when n is below p. With p = 10, 7 gives "07" and 42 gives
			// "42".
			if (n < p)
			{
				return zero + n;
			}
			else
			{
				return n.ToString();
			}
		}
	}
}
