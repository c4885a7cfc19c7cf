/*
 * Builds a scratch-off mask: an alpha-only texture is set on the target's material, and each
 * stroke multiplies the mask's alpha down by a brush's alpha. Start creates the mask only when the
 * material uses the expected shader. PaintAt raycasts a screen point onto the target's collider,
 * maps the hit's second UV set to mask pixels, and stamps the brush either there or along the line
 * from the previous hit. The last hit is kept between calls and cleared on a miss, so continuous
 * strokes do not join across gaps.
 */
using UnityEngine;

public class GuaGuaLe : MonoBehaviour 
{
	public int width = 256;					
	public int height = 256;

	public GameObject	targetObj;			//需要对他作用的目标
	public Camera		cam;				//射线起发相机
	public Texture2D 	brushTexture;		//画笔材质

	private Material 	mat;			
	private Texture2D	maskTexture;		//横版材质
	
	private string shaderName	= "Custom/GuaGuaLe/Mask_GuaGuaLe";		
	private string propertyName	= "_Blend_Texture";

	private int brushWidth;
	private int brushHeight;
	private Color[] brushColors;

	private int pixelStep= 3;
	private int lastCenterX = -1;
	private int lastCenterY = -1;

	// Use this for initialization
	void Start () {
		Init();
	}

	//初始化
	private void Init()
	{
		if (targetObj==null)
		{
			targetObj = base.gameObject;
		}

		if (targetObj!=null && targetObj.renderer!=null)
		{
			mat = targetObj.renderer.material;
		}

		//初始化材质
		if (mat!=null && mat.shader.name == shaderName)
		{
			maskTexture = new Texture2D(width,height,TextureFormat.Alpha8,false);
			maskTexture.wrapMode = TextureWrapMode.Clamp;

			mat.SetTexture(propertyName,maskTexture);
			MaskAll();
		}
		else
		{
			Debug.LogWarning(mat != null ? mat.shader.name : "GuaGuaLe: no material on " + targetObj.name);
		}

		//初始化画笔材质
		if (brushTexture!=null)
		{
			brushColors = brushTexture.GetPixels();
			brushWidth = brushTexture.width;
			brushHeight = brushTexture.height;
		}
		else
		{
			Debug.LogError("Missing brushTextures ");
		}
		
		//初始化默认相机
		if (cam == null)
		{
			cam = Camera.main;
			Debug.Log("Set main camer as the Raycast camera.");
		}
	}

	//射射作用坐标
	public void PaintAt(Vector3 mousePosition, bool continuous = false)
	{
		RaycastHit hit;
		// Only the target's own collider is cast against, so other colliders take no strokes.
		if (!targetObj.collider.Raycast(cam.ScreenPointToRay(mousePosition),out hit,Mathf.Infinity))
		{
			lastCenterX = -1;
			lastCenterY = -1;
			return;
		}

		// Unity fills texture coordinates only for hits on a MeshCollider.
		Vector2 pixelUV = hit.textureCoord2;
		pixelUV.x *= maskTexture.width;
		pixelUV.y *= maskTexture.height;

		int centerX = Mathf.FloorToInt(pixelUV.x);
		int centerY = Mathf.FloorToInt(pixelUV.y);

		if (continuous && lastCenterX != -1 && lastCenterY != -1 && HasMoved(centerX,centerY))
		{
			int distance = Mathf.Max(Mathf.Abs(lastCenterX - centerX),Mathf.Abs(lastCenterY - centerY));

			// Stamps fall at most pixelStep apart along the longer axis; for example, from (10,10)
			// to (20,14) the distance is 10, steps is 4, and five stamps land at alpha 0, 0.25,
			// 0.5, 0.75 and 1.
			int steps = Mathf.CeilToInt((float)distance / pixelStep);
			
			for (int i = 0;i<=steps;i++)
			{
				float alpha = (float) i / (float) steps;
				
				int x = Mathf.FloorToInt(Mathf.Lerp(lastCenterX,centerX,alpha));
				int y = Mathf.FloorToInt(Mathf.Lerp (lastCenterY,centerY,alpha));
				
				PaintMuliplyAt(x,y);
			}
		}
		else
		{
			PaintMuliplyAt(centerX,centerY);
		}

		maskTexture.Apply();
		
		lastCenterX = centerX;
		lastCenterY = centerY;
	}

	//遮罩全开
	public void MaskAll()
	{
		maskTexture.SetPixels(PureColors(maskTexture.width,maskTexture.height,new Color(1,1,1,1)));
		maskTexture.Apply();
	}
	
	//遮罩全关
	public void ShowAll()
	{
		maskTexture.SetPixels(PureColors(maskTexture.width,maskTexture.height,new Color(1,1,1,0)));
		maskTexture.Apply();
	}

	#region private

	//相乘
	private void PaintMuliplyAt(int centerX,int centerY)
	{
		Vector2 startVert = new Vector2(centerX - brushWidth/2, centerY - brushHeight/2);
		Vector2 endVert = startVert + new Vector2(brushWidth,brushHeight);

		// The brush rectangle is clipped to the mask, and invalidStart and invalidEnd hold how far
		// each corner was pulled in, so the matching part of the brush can be cut out.
		Vector2 newStart = new Vector2(Mathf.Clamp(startVert.x,0,maskTexture.width),Mathf.Clamp(startVert.y,0,maskTexture.height));
		Vector2 newEnd = new Vector2(Mathf.Clamp(endVert.x,0,maskTexture.width),Mathf.Clamp(endVert.y,0,maskTexture.height));

		Vector2 invalidStart = (startVert == newStart) ? Vector2.zero : newStart - startVert;
		Vector2 invalidEnd = (endVert == newEnd) ? Vector2.zero : newEnd - endVert;

		Color[] maskColors = maskTexture.GetPixels((int)newStart.x,(int)newStart.y,
		                                           (int)(newEnd.x - newStart.x), (int)(newEnd.y - newStart.y));
		Color[] colors;

		if (invalidStart!=Vector2.zero || invalidEnd!=Vector2.zero)	//裁剪去空
		{
			Color[] brushTemp = new Color[maskColors.Length]; 

			int n=0;

			// The loops run from the clipped start offset to the brush size plus the zero or
			// negative end offset, copying brush pixels row by row in the same order GetPixels
			// returned the mask block.
			for (int j = (int)invalidStart.y;j<invalidEnd.y + brushHeight;j++)
			{
				for (int i = (int)invalidStart.x;i<invalidEnd.x + brushWidth;i++)
				{
					brushTemp[n] = brushColors[j*brushWidth+i];
					n++;
				}
			}

			colors = brushTemp;
		}
		else
		{
			colors = brushColors;
		}

		for (int k=0;k<colors.Length;k++)		//相乘
		{
			// A brush pixel of full alpha clears the mask there, and repeated strokes only lower
			// it further; for example, 0.8 under a brush alpha of 0.5 becomes 0.4.
			maskColors[k].a = maskColors[k].a * (1-colors[k].a);
		}

		maskTexture.SetPixels((int)newStart.x,(int)newStart.y,
		                      (int)(newEnd.x - newStart.x),(int)(newEnd.y - newStart.y),maskColors);
	}

	//定点无移动
	private bool HasMoved(int centerX, int centerY)
	{
		return (lastCenterY != centerY || lastCenterX != centerX);
	}

	//制造纯色材质
	private Color[] PureColors(int width,int height,Color color)
	{
		Color[] colors = new Color[width * height];
		
		for (int i=0;i<colors.Length;i++)
		{
			colors[i] = color;
		}

		return colors;
	}
	#endregion
}
