/*
 * Shows a loading popup as either a spinner only or a spinner with an animated percentage.
 * SetupSimple sets endProgress to -1, and Update treats that value as spinner-only mode. Setup
 * resets progress to 0 and sets a target, and Modify continues from the previous target toward a
 * new one. Each frame, Update eases currentProgress toward the target and writes it to the text
 * and the fill image; Pause stops the tweens that both setup methods start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityToolbox;

/// <summary>
/// Loading弹框
/// </summary>
public class LoadingPopup : BasicUI
{
	//标题文本
	public Text titleText;
	//进度文本组
	public GameObject progressRoot;
	//进度文本
	public Text progressText;
	//填充文本
	public Image fillAmount;
	//描述文本
	public Text describeText;
	//旋转补间动画
	public TweenRotateAdd tweenAdd;
	//移动补间动画组
	public TweenRectTransformMoveTo[] tweenMoveTos;
	//进度文本动画速度
	private float speed = 1;
	//浮点进度
	private float startProgress;
	/// <summary>
	/// Progress runs on a 0–100 scale, since Update divides it by 100 for the fill amount.
	/// </summary>
	private float currentProgress;
	private float endProgress;

	public void SetupSimple()
	{
		//隐藏结束进度
		endProgress = -1;

		//隐藏进度文本
		progressText.gameObject.SetActive(false);
		//隐藏填充文本
		fillAmount.gameObject.SetActive(false);
		//隐藏进度文本组
		progressRoot.SetActive(false);
		//旋转特效
		tweenAdd.Run();
		foreach (var item in tweenMoveTos)
		{
			item.Resume();
		}
	}

	//设置弹框
	public void Setup(float _endProgress = 0, string describe = "", float _speed = 0)
	{
		//赋值文本动画速度
		if (_speed != 0)
		{
			// A speed of 0 keeps the previous value, so the speed carries over between calls.
			speed = _speed;
		}

		//初始化浮点进度
		startProgress = 0;
		currentProgress = 0;
		endProgress = _endProgress;

		//更改描述文本
		describeText.text = describe;

		//开启进度文本
		progressText.gameObject.SetActive(true);
		//开启填充文本
		fillAmount.gameObject.SetActive(true);
		//根据文本是否存在，开启进度文本组
		progressRoot.SetActive(!string.IsNullOrEmpty(describe));

		//旋转特效
		tweenAdd.Run();
		foreach (var item in tweenMoveTos)
		{
			item.Resume();
		}
	}

	//修改弹框
	public void Modify(float _endProgress = 0, string describe = "", float _speed = 0)
	{
		//赋值文本动画速度
		if (_speed != 0)
		{
			speed = _speed;
		}

		//将结束进度赋予当前进度
		currentProgress = endProgress;
		startProgress = currentProgress;
		endProgress = _endProgress;
		describeText.text = describe;
	}

	//暂停动画
	public void Pause()
	{
		//停止旋转特效
		tweenAdd.Stop();
		//停止移动特效
		foreach (var item in tweenMoveTos)
		{
			item.Pause();
		}
	}

	private void Update()
	{
		//如果未进入简易弹框
		if (endProgress != -1)
		{
			//如果当前数值和终点相差不小于0.1，则继续进行变化
			if (System.Math.Abs(currentProgress - endProgress) >= 0.1f)
			{
				//进度渐变
				currentProgress = Mathf.Lerp(currentProgress, endProgress, Time.deltaTime / speed);
				progressText.text = currentProgress.ToString("F1");
				//赋值填充文本
				fillAmount.fillAmount = currentProgress / 100;
			}
		}
	}
}
