using System;
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.EVMETOR
{
	// The parental gate: a multiplication a young child can't work out. Only the right product
	// passes; a wrong answer or Cancel refuses.
	public class ParentGate : WindowBase
	{
		public Text questionText;
		public InputField answerField;

		Action<bool> result;
		int answer;

		public void Show(Action<bool> result)
		{
			this.result = result;
			int a = UnityEngine.Random.Range(6, 10), b = UnityEngine.Random.Range(6, 10);
			answer = a * b;
			questionText.text = a + " × " + b + " = ?";
			answerField.text = string.Empty;
			Show();
		}

		public void BtnOkClick()
		{
			int given;
			Close(int.TryParse(answerField.text.Trim(), out given) && given == answer);
		}

		public void BtnCancelClick()
		{
			Close(false);
		}

		void Close(bool passed)
		{
			var r = result;
			result = null;
			Hide();
			if (r != null)
				r(passed);
		}
	}
}
