/*
 * Turns a UI image into a scratch-off layer. Init copies the cover texture into a writable ARGB32
 * copy, downloads the award image and places it behind the cover. Once isenable is set, Update
 * erases elliptical patches of the copy wherever the left mouse button is held. Each erased opaque
 * pixel lowers scratcherRate, the percentage of cover left, which starts at 100, and OnShowReward
 * fires once when it reaches threshold. Size-dependent values must be refreshed with UpdateAward
 * after resizing.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Garmetor.Module{
    public class Scratcher : MonoBehaviour
    {
        public bool isenable;
        public bool isCollected = false;
        public ScratchAward scratchAward;
        public Action OnShowReward;
        bool isInit = false;

        /// <summary>
        /// Percentage of cover left at which the reward is shown; 20 means about 80 percent of the
        /// opaque area must be scratched.
        /// </summary>
        float threshold = 20.0f;
        Texture2D tex;
        Texture2D source_tex;
        RectTransform scratcherTran;

        /// <summary>
        /// Total pixels divided by opaque pixels. It scales each erased pixel's share so that
        /// clearing every opaque pixel brings scratcherRate from 100 to 0.
        /// </summary>
        float scratcherScale = 1f;
        double scratcherRate = 100;

        float brushScale = 1f;
        
        /// <summary>
        /// Half-width and half-height, in texture pixels, of the box scanned per scratch; the
        /// erased ellipse inside it has half these values as its semi-axes.
        /// </summary>
        Vector2 brushSize = Vector2.zero;
        Vector2 scratcherRect = Vector2.zero;

        GameObject awardObj;
        GameObject bgObj;
        bool ratioHeight; 

        /// <summary>
        /// Erased pixels get alpha 1/256 rather than zero. This stays under the 0.5 opacity test,
        /// so each pixel is counted only once.
        /// </summary>
        Color removeColor;
        int startY;
        int startX;
        int endY;
        int endX;

        public async void Init(IScratchCardExt ext,GameObject scratcher, ScratchAward _scratchAward, float _threshold = 20f) {
            threshold = _threshold;
            isCollected = false;
            scratcherRate = 100;
            scratchAward = _scratchAward;
            scratcherTran = scratcher.GetComponent<RectTransform>();
            scratcher.AddComponent<Mask>();
            scratcherRect = new Vector2(
                            scratcherTran.sizeDelta.x * scratcherTran.lossyScale.x / 2, 
                            scratcherTran.sizeDelta.y * scratcherTran.lossyScale.y / 2); 
            // mainTexture is read back to CPU pixels, so the source must be a readable Texture2D.
            // The copy, not the source, is what gets scratched.
            source_tex = ((Texture2D)scratcher.GetComponent<RawImage>().mainTexture);
            scratcher.GetComponent<RawImage>().texture = ConvertARGB32Tex(source_tex);
            tex = scratcher.GetComponent<RawImage>().texture as Texture2D;
            ratioHeight = tex.height > tex.width;
            brushScale = GetScreenScale();
            // The base brush is 40, scaled by the texture's aspect on one axis and divided by
            // lossyScale, so a larger scale gives a smaller brush in texture pixels. For example,
            // a 200-wide, 100-high texture at scale 1 gives (20, 40).
            brushSize = new Vector2(
                            40 * (ratioHeight ? 1 : (float)tex.height / tex.width) * (1/scratcherTran.lossyScale.x), 
                            40 * (ratioHeight ? (float)tex.height / tex.width : 1) * (1/scratcherTran.lossyScale.y)) * brushScale;

            removeColor = new Color(0, 0, 0, 1f/256f);
            // isInit stays false until the award has loaded, so Scratch ignores input during the
            // download.
            isInit = false;
            float realImgSize = 0;
            Color[] colorArray = tex.GetPixels();
            foreach(var color in colorArray) {
                if(color.a > 0.5f) {
                    realImgSize++;
                }
            }

            // Example: a 100x100 cover with 2500 pixels above 0.5 alpha gives 4, so each erased
            // pixel subtracts 0.04 and all 2500 together subtract 100. A fully transparent cover
            // falls back to 1.
            scratcherScale = (realImgSize > 0)?(colorArray.Length/realImgSize):1.0f;
            string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(ext.GetImageURL(scratchAward.awardID));
            // The award file is cached locally and then decoded. If decoding fails, nothing is
            // built and isInit stays false, which leaves the card inert.
            await Downloader.Instance.DownloadFileAsync(ext.GetImageURL(scratchAward.awardID), path, false);
            byte[] bytes = await FileTools.ReadFile(path);
            Texture2D img = new Texture2D(2, 2);
            bool loadImage = img.LoadImage(bytes);
            if (loadImage) {
                awardObj = new GameObject("Award");
                awardObj.AddComponent<RawImage>().texture = img;
                awardObj.transform.SetParent(scratcherTran);
                awardObj.transform.localPosition = Vector3.zero;
                awardObj.transform.localScale = Vector3.one;
                awardObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
                awardObj.GetComponent<RectTransform>().sizeDelta = scratcherTran.sizeDelta;

                // A second image showing the same writable texture is layered over the award, so
                // edits to tex appear on both images.
                bgObj = new GameObject("Scratcher");
                bgObj.AddComponent<RawImage>().texture = tex;
                bgObj.transform.SetParent(scratcherTran);
                bgObj.transform.localPosition = Vector3.zero;
                bgObj.transform.localScale = Vector3.one;
                bgObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
                bgObj.GetComponent<RectTransform>().sizeDelta = scratcherTran.sizeDelta;

                ResizeAward();

                // Moving bgObj first and then awardObj first leaves the award as the first child
                // and the cover copy second, so the award draws behind the cover.
                bgObj.transform.SetAsFirstSibling();
                awardObj.transform.SetAsFirstSibling();

                isInit = true;
                // Input stays off after setup until something sets isenable.
                isenable = false;
            }
        }

        /// <summary>
        /// SetPixels and Apply on a fresh uncompressed texture give an editable copy without
        /// mipmaps, which the caller owns and must destroy.
        /// </summary>
        Texture2D ConvertARGB32Tex(Texture2D tex) {
            var pixels = tex.GetPixels();
            var newTex = new Texture2D(tex.width, tex.height, TextureFormat.ARGB32, false);
            newTex.SetPixels(pixels);
            newTex.Apply();
            return newTex;
        }

        void Update() {
            if(isenable == false) {
                return ;
            }
            StandaloneInputControl();
        }

        /// <summary>
        /// Recomputes the size-dependent values after the scratcher is resized or rescaled;
        /// brushScale, ratioHeight and scratcherScale keep the values Init gave them.
        /// </summary>
        public void UpdateAward() {
            if (isInit) {
                bgObj.GetComponent<RectTransform>().sizeDelta = scratcherTran.sizeDelta;
                scratcherRect = new Vector2(
                                scratcherTran.sizeDelta.x * scratcherTran.lossyScale.x / 2.0f, 
                                scratcherTran.sizeDelta.y * scratcherTran.lossyScale.y / 2.0f);
                brushSize = new Vector2(
                                40 * (ratioHeight ? 1 : (float)tex.height / tex.width) * (1f/scratcherTran.lossyScale.x), 
                                40 * (ratioHeight ? (float)tex.height / tex.width : 1) * (1f/scratcherTran.lossyScale.y)) * brushScale;
                ResizeAward();
            }
        }

        void ResizeAward() {
            var rectTransform = awardObj.GetComponent<RectTransform>();
            var awardImage = awardObj.GetComponent<RawImage>();
            // Fill stretches the award. Fit keeps the award's aspect ratio inside the cover, and
            // OverSize keeps the aspect ratio while covering the whole area, with the excess
            // clipped by the scratcher's Mask. For example, a 400x200 container (ratio 2) with a
            // 100x100 image gives 200x200 under Fit and 400x400 under OverSize.
            var containerRatio = scratcherTran.sizeDelta.x / scratcherTran.sizeDelta.y;
            var imageRatio = awardImage.texture.width / (float)awardImage.texture.height;
            Vector2 targetSize = Vector2.zero;

            switch (scratchAward.scaleType) {
                case Scale_type.Fill:    //延伸
                    rectTransform.sizeDelta = scratcherTran.sizeDelta;
                    break;
                case Scale_type.Fit:    //符合
                    if (containerRatio > imageRatio) {
                        //container更像横向長方形
                        targetSize = new Vector2(
                            scratcherTran.sizeDelta.y / awardImage.texture.height * awardImage.texture.width,
                            scratcherTran.sizeDelta.y);
                    } else if (containerRatio < imageRatio) {
                        //container更像縱向長方形
                        targetSize = new Vector2(
                            scratcherTran.sizeDelta.x,
                            scratcherTran.sizeDelta.x / awardImage.texture.width * awardImage.texture.height);
                    }else {
                        //一樣是正方形container or texture，不需要任何調整
                        targetSize = new Vector2(
                            scratcherTran.sizeDelta.x,
                            scratcherTran.sizeDelta.y);
                    }

                    rectTransform.sizeDelta = targetSize;
                    break;
                case Scale_type.OverSize:    //超出
                    if(containerRatio > imageRatio) {
                        targetSize = new Vector2(
                            scratcherTran.sizeDelta.x,
                            awardImage.texture.height * scratcherTran.sizeDelta.x / awardImage.texture.width);
                    } else if(containerRatio < imageRatio) {
                        targetSize = new Vector2(
                            scratcherTran.sizeDelta.y * awardImage.texture.width / awardImage.texture.height,
                            scratcherTran.sizeDelta.y);
                    } else {
                        //container 跟 texture一樣是正方形畫布，不需要任何調整
                        targetSize = new Vector2(
                            scratcherTran.sizeDelta.x,
                            scratcherTran.sizeDelta.y);
                    }

                    rectTransform.sizeDelta = targetSize;
                    break;
            }
        }

        void StandaloneInputControl() {
            //MouseClickDown and inside ScratchCard
            if(Input.GetMouseButton(0) && isInsideScratcher(Input.mousePosition)) {
                handleTouchMoved(Input.mousePosition);
            }
        }

        void MobileInputControl() {
            //TouchDown and inside ScratchCard
            if(Input.GetTouch(0).phase == TouchPhase.Began) {
                if(isInsideScratcher(Input.GetTouch(0).position)) {
                    handleTouchMoved(Input.GetTouch(0).position);
                }
            }
        }

        bool isInsideScratcher(Vector2 pos) {
            return RectTransformUtility.RectangleContainsScreenPoint (scratcherTran, pos);
        }

        void handleTouchMoved(Vector2 mousePos) {
            // The screen offset from the scratcher's position is rotated by minus its z angle into
            // the card's own axes, then shifted by half its scaled size, so a point at the
            // position maps to the middle of the texture.
            Vector2 worldPos = mousePos - (Vector2)scratcherTran.position;
            float radian = scratcherTran.rotation.eulerAngles.z * Mathf.Deg2Rad;
            worldPos = new Vector2(worldPos.x * Mathf.Cos(radian) + worldPos.y * Mathf.Sin(radian),worldPos.y * Mathf.Cos(radian) - worldPos.x * Mathf.Sin(radian));
            Scratch(worldPos + scratcherRect);
        }

        void Scratch(Vector2 point)
        {
            if (!isInit) {
                return;
            }
            
            // Maps scaled screen units to texture pixels. For example, with half-size (200, 100)
            // and an 800x400 texture, point (200, 100) becomes (400, 200), the texture's center.
            point = new Vector2(point.x * ((float)tex.width / scratcherRect.x) / 2f, point.y * ((float)tex.height / scratcherRect.y) / 2f);
            startX = (int)Mathf.Clamp((point.x - brushSize.x), 0, tex.width);
            endX = (int)Mathf.Clamp((point.x + brushSize.x), 0, tex.width);
            startY = (int)Mathf.Clamp((point.y - brushSize.y), 0, tex.height);
            endY = (int)Mathf.Clamp((point.y + brushSize.y), 0, tex.height);

            for (int y = startY - (int)point.y; y < endY - point.y; ++y)
            {
                for (int x = startX - (int)point.x; x < endX - point.x; ++x) {
                    // The ellipse test uses half of brushSize as its semi-axes, and only pixels
                    // still above 0.5 alpha are erased and counted.
                    if (((float)(x * x) / (brushSize.x * brushSize.x / 4) + (float)(y * y) / (brushSize.y * brushSize.y / 4) <= 1.0f) && tex.GetPixel(x + (int)point.x,y + (int)point.y).a > 0.5f) {
                        scratcherRate -= (1.0d / (tex.width * tex.height)) * scratcherScale * 100.0d;
                        tex.SetPixel(x + (int)point.x, y + (int)point.y, removeColor);
                        
                    }
                }
            }
            
            tex.Apply();
            
            // isCollected makes the reward fire only once per Init.
            if(scratcherRate <= threshold && !isCollected) {
                isCollected = true;
                OnShowReward?.Invoke();
            }
        }

        float GetScreenScale() {
            return 1.0f;
        }
        
        void Reset() {
            Destroy(scratcherTran.gameObject.GetComponent<RawImage>().texture);
            tex = ConvertARGB32Tex(source_tex);
            scratcherTran.gameObject.GetComponent<RawImage>().texture = tex;
            bgObj.GetComponent<RawImage>().texture = tex;
        }

        public void ShowAward(bool active) {
            // Passing true hides the cover image and its copy, which uncovers the award; passing
            // false shows them again.
            scratcherTran.gameObject.GetComponent<RawImage>().enabled = !active;
            bgObj.GetComponent<RawImage>().enabled = !active;
        }

        /// <summary>
        /// Points at a new cover object and gives it its own writable copy, which bgObj then shows;
        /// the existing award object is kept.
        /// </summary>
        public void SwitchScratcherBg(GameObject scratcher) {
            scratcherTran = scratcher.GetComponent<RectTransform>();
            scratcherRect = new Vector2(
                            scratcherTran.sizeDelta.x * scratcherTran.lossyScale.x / 2, 
                            scratcherTran.sizeDelta.y * scratcherTran.lossyScale.y / 2); 
            source_tex = ((Texture2D)scratcher.GetComponent<RawImage>().mainTexture);
            scratcher.GetComponent<RawImage>().texture = ConvertARGB32Tex(source_tex);
            tex = scratcher.GetComponent<RawImage>().texture as Texture2D;
            bgObj.GetComponent<RawImage>().texture = tex;
        }

        public async void SwitchAward(IScratchCardExt ext, ScratchAward _scratchAward) {
            scratchAward = _scratchAward;
            string path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(ext.GetImageURL(scratchAward.awardID));
            await Downloader.Instance.DownloadFileAsync(ext.GetImageURL(scratchAward.awardID), path, false);
            byte[] bytes = await FileTools.ReadFile(path);
            Texture2D img = new Texture2D(2, 2);
            bool loadImage = img.LoadImage(bytes);

            if (loadImage) {
                // The old award object is destroyed only after the new image decodes, so a failed
                // download keeps the current award.
                Destroy(awardObj);
                awardObj = new GameObject("Award");
                awardObj.AddComponent<RawImage>().texture = img;
                awardObj.transform.SetParent(scratcherTran);
                awardObj.transform.localPosition = Vector3.zero;
                awardObj.transform.localScale = Vector3.one;
                awardObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
                awardObj.GetComponent<RectTransform>().sizeDelta = scratcherTran.sizeDelta;
                ResizeAward();
                awardObj.transform.SetAsFirstSibling();
            }
        }

        private void OnDestroy() {
            // tex is a runtime texture made by ConvertARGB32Tex, so it is destroyed here along
            // with the component.
            Destroy(tex);
        }
    }
}
