/*
 * Scrolls text messages across the screen from right to left in horizontal lanes, with at most
 * maxLimit messages moving at once. sendMsg queues text and sets things up on first use. Every
 * skipFrame frames, Update hands the oldest queued message to scrollMsg, which picks a lane with
 * enough room, takes a pooled copy of the first child template, and tweens it from the right edge
 * until it has fully left the screen. When a tween ends, onFinished takes the object out of its
 * lane and returns it to the pool, and the pool is destroyed after a quiet period with nothing
 * queued.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("NGUI/Ext/Dan Mu")]
public class UIDanMu : MonoBehaviour {


	//顶部控制
	public float topYRatio;

	//底部控制
	public float bottomYRatio;

	//总行数
	public int maxLimit = 100;

	//滚动过程左右间距
	public int gapX = 20;	
	//每行间距
	public int gapY = 20;


	//滚动持续时间
	public float duration = 10f;

	//缓存回收延时(秒)
	public float clearCacheAfter = 5f;

	//速度控制,速度为确定值，匀速移动
	public bool fixedSpeed = true;
	public float speed = 100f;

	//弹幕动画最大最小持续时间
	public float maxTime = 20f;
	public float minTime = 5f;

	//居中显示
	public bool center = true;

	//窗口行数

	int maxLine = 1;

	/// <summary>
	/// Queue of messages not yet shown; the head is kept and retried while no lane has room.
	/// </summary>
	List<string> delayMsg = new List<string>();

	/* Private Field */
	float deltaTotal;
	GameObject mTemplate;

	int screenWidth;
	int screenHeight;
	/// <summary>
	/// Half the screen size, so positions are measured from the screen centre; ox is also the x
	/// where every message starts.
	/// </summary>
	int ox;
	int oy;
	int minY;

	Vector3 mV3;

	List<GameObject> cacheObj;
	/// <summary>
	/// Number of messages currently moving, raised by scrollMsg and lowered by onFinished and
	/// clearScreen.
	/// </summary>
	int maxCount;
	int segmentSize;	//行高

	//窗口行数列表
	List<GameObject>[] lineList;

    public int skipFrame = 1;
    int skip = 0;

	/// <summary>
	/// Works out the number of lanes from the screen height. For example, height 720, both ratios
	/// 0.1, font size 24 and gapY 20 give minY 72, maxY 624 and a segment of 44, so (624-72)/44 =
	/// 12 lanes. There is always at least one lane.
	/// </summary>
	void init()
	{
		Vector2 ss = NGUITools.screenSize;
		this.screenWidth = (int)ss.x;
		this.screenHeight = (int)ss.y;

		ox = (int)(ss.x/2);
		oy = (int)(ss.y/2);

		if(transform.childCount > 0){
			mTemplate = transform.GetChild(0).gameObject;
			// Each copy inherits this Line component, which records the lane its message is in.
			mTemplate.AddComponent<Line>();
			mTemplate.SetActive(false);		
		}

		mV3 = new Vector3();

		cacheObj = new List<GameObject>();

		var t = mTemplate.GetComponent<NGUIHTML>();
		var fontSize = t.defaultFont.fontSize;


		minY = (int)(screenHeight*topYRatio);
		int maxY = screenHeight -fontSize- (int)(screenHeight*bottomYRatio);

		segmentSize = fontSize + gapY;
		if(segmentSize<1){
			segmentSize = 1;
		}
		maxLine = (maxY - minY)/segmentSize ;
		if(maxLine<1){
			maxLine = 1;
		}


		lineList = new List<GameObject>[maxLine];
		
	}

	public void sendMsg(string msg)
	{
		if(mTemplate==null){
			init();
		}

		delayMsg.Add(msg);

		// New input restarts the idle timer that leads to clearCache.
		deltaTotal = 0;
	}

	void onFinished(){
		// UITweener.current is the tween whose finish callback is running, so its GameObject is
		// the message that just left the screen.
		var go = UITweener.current.gameObject;

		var line = go.GetComponent<Line>().idx;

		var l = lineList[line];					

		l.Remove(go);		
		cacheObj.Add(go);

		go.SetActive(false);
		maxCount --;
	}

	/// <summary>
	/// Reuses the oldest pooled object when there is one, and otherwise clones the template under
	/// this transform at unit scale.
	/// </summary>
	GameObject newObj(){
		if(cacheObj.Count==0){
			var go = Instantiate(mTemplate) as GameObject;
			go.transform.parent = transform;	
			go.transform.localScale = Vector3.one;
			go.SetActive(true);
			return go;
		}

		var o = cacheObj[0];
		cacheObj.RemoveAt(0);
		o.SetActive(true);
		return o;
	}

	/// <summary>
	/// Room left on the right: the screen's right edge (ox) minus the trailing edge of the lane's
	/// last message. For example, with ox 640, last x 500 and width 100, the gap is 40. An empty
	/// list gives screenWidth, and a negative gap means the last message has not fully entered yet.
	/// </summary>
	int calcLineGapX(List<GameObject> line)
	{
		if(line.Count>0){
			var preChild = line[line.Count-1];
			var lbl = preChild.GetComponent<NGUIHTML>();

			int x = (int)preChild.transform.localPosition.x + lbl.width;
			
			return ox - x;
		}

		return screenWidth;
	}

	/// <summary>
	/// Scans lanes from the top and remembers the used lane with the most room. On reaching a lane
	/// never used, it returns the remembered lane if that lane has at least gapX room, and
	/// otherwise opens the new lane.
	/// </summary>
	int calcLine(){

		int maxGapX = 0;
		int line = 0;
		for(int i=0;i<lineList.Length;i++){
			var l = lineList[i];
			
			if(l==null){
				if(maxGapX >= gapX){
					return line;
				}else{
					return i;
				}
			}
			
			var gap = calcLineGapX(l);
			if(gap>maxGapX){
				maxGapX  = gap;
				line = i;
			}
		}
		
		// When every lane is used and none has positive room, -1 keeps the message queued.
		return maxGapX > 0 ? line : -1;
	}

	/// <summary>
	/// Same rule as calcLine, but the search starts at the middle lane and moves outward, one lane
	/// down then one lane up; with 5 lanes the order is 2, 1, 3, 0, 4. It returns -1 when no used
	/// lane has positive room.
	/// </summary>
	int calcLineCenter()
	{
		int startIndex = (lineList.Length-1)/2;
		int sl = startIndex - 1;
		
		int maxGapX = 0;
		int line = -1;
		while(sl>=0 || startIndex<lineList.Length){

			if(startIndex<lineList.Length){
				var l = lineList[startIndex];
				
				if(l==null){
					if(maxGapX >= gapX){
						return line;
					}else{
						return startIndex;
					}
				}
				
				var gap = calcLineGapX(l);
				if(gap>maxGapX){
					maxGapX  = gap;
					line = startIndex;
				}

				startIndex++;
			}

			if(sl>=0){
				var l = lineList[sl];
				
				if(l==null){
					if(maxGapX >= gapX){
						return line;
					}else{
						return sl;
					}
				}
				
				var gap = calcLineGapX(l);
				if(gap>maxGapX){
					maxGapX  = gap;
					line = sl;
				}

				sl--;

			}	
			
		}
	
		return line;
	}

	float _clamp(float v,float min,float max)
	{
		if(v>max){
			return max;
		}

		if(v<min){
			return min;
		}

		return v;
	}

	bool scrollMsg(string msg)
	{
		int line;
		if(center){
			line = calcLineCenter();
		}else{
			line = calcLine();
		}


		
		if(line<0){
			return false;
		}


		var go = newObj();

		NGUIHTML lbl = go.GetComponent<NGUIHTML>();
		lbl.html = msg;
		// The label is refreshed now so that width matches the new text before the start and end
		// positions are computed.
		lbl.ForceUpdate();

		go.GetComponent<Line>().idx = line;
		var l = lineList[line];
		if(l==null){
			l = new List<GameObject>();
			lineList[line] = l;
		}		
		l.Add(go);

		mV3.x = ox;
        // Lane 0 sits minY below the top of the screen, and each further lane is one segment
        // lower.
        mV3.y = oy - minY - line*segmentSize;

		go.transform.localPosition = mV3;

		var dur = this.duration;
		var totalWidth = screenWidth + lbl.width;
		if(fixedSpeed && speed > 1){
			//速度控制
			dur = _clamp(totalWidth/speed,minTime,maxTime);
	
		}
		// Ending at ox - totalWidth puts the message's trailing edge exactly at the left edge of
		// the screen.
		mV3.x = ox - totalWidth;
		var twp = TweenPosition.Begin(go,dur, mV3);
		twp.AddOnFinished(onFinished);

		maxCount ++;

		return true;

	}

	public void clearCache(){
		for(int i=0;i<cacheObj.Count;i++){
			var o = cacheObj[i];
			if(o!=null){
				Destroy(o);
			}
		}
		cacheObj.Clear();
	}

	public void clearMsg(){
		delayMsg.Clear();
	}

	/// <summary>
	/// The tweens are disabled before their objects go back to the pool, so onFinished does not run
	/// for them; that is why the count is lowered here instead.
	/// </summary>
	public void clearScreen(){

		for(int i=0;i<lineList.Length;i++){
			var l = lineList[i];

			if(l!=null){			
				for(int j=0; j<l.Count;j++){
					var go = l[j];

					var tw = go.GetComponent<TweenPosition>();
					if(tw){
						tw.enabled = false;
					}

					go.SetActive(false);
					cacheObj.Add(go);
					maxCount --;
				}
				l.Clear();
			}
		}
	}

	public int msgCount()
	{
		return delayMsg.Count;
	}

	void Update () {

		if(delayMsg.Count == 0){
			//计算删除缓存
			if(transform.childCount>1){
				deltaTotal += Time.deltaTime;
				if(deltaTotal>clearCacheAfter){
					clearCache();
				}
			}
			return;
		}

		// With skipFrame 1 a message is tried every frame; with 3, every third frame.
		skip++;
		skip %= skipFrame;

		if(skip!=0){
			return;
		}
		
        Debug.Log(skip);

		if(maxCount>=maxLimit){
			return;
		}

		var b = scrollMsg(delayMsg[0]);
		// A message is dropped from the queue only after it has been placed in a lane; otherwise
		// it is tried again on a later frame.
		if(b){
			delayMsg.RemoveAt(0);
		}

	}
					      

	/// <summary>
	/// Per-object lane index, written by scrollMsg and read by onFinished to find the right lane
	/// list.
	/// </summary>
	class Line : MonoBehaviour{
		public int idx;
	}

}
