/*
 * Draws several source images side by side, or as thumbnails over a background, onto fixed-size
 * System.Drawing bitmaps and saves the result as JPEG, and as PNG for the background layouts. It
 * also exposes authorized Web API actions that mostly forward to same-named TELREVEX methods, and
 * it turns MediaItems records into TelrevexAngMediaItem objects with a cloud URL, flags and an
 * optional embedded thumbnail. getMediasFromUser1 walks a dictionary of items as a tree and feeds
 * each one to addMediaItem, which reads files under mediasDir and can query child items by level.
 * Most methods here share the myViewBag passed in or returned by getViewBag. They pass exception
 * messages to AjouteDebug rather than throw, so a failure shows up as a missing output file or a
 * sentinel return value.
 */
using QuaviZo.sources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Http;
using System.Xml.Serialization;
using QuaviZo.Helper;
using System.Runtime.Caching;
using System.Globalization;

using DorvoMex.Models;
using DorvoMex.Helper;
using DevExpress.Spreadsheet;
using System.Drawing;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Draws thumbnail inside the width1 x height1 cell whose top-left corner is (dx, dy),
        /// keeping its aspect ratio and centring it along the axis that has spare room. For
        /// example, a 400x300 source in a 169x95 cell: 169 wide gives 126 high, which is more than
        /// 95, so it is refitted to 95 high and 126 wide (95*400/300), with x = (169-126)/2 = 21.
        /// </summary>
        private void CombineImages1(System.Drawing.Graphics g, System.Drawing.Bitmap thumbnail,
            int dx, int dy,
            int width1, int height1)
        {
            try
            {
                int nwidth, nheight;
                int x, y;
                x = 0;
                y = 0;
                // Landscape sources are first fitted to the cell width and the rest to the cell
                // height. A square source (equal sides) takes the second branch.
                if (thumbnail.Width > thumbnail.Height)
                {
                    nwidth = width1;
                    nheight = (int)((float)width1 * (float)thumbnail.Height / (float)thumbnail.Width);
                    // Fitting to the width made the image taller than the cell, so it is refitted
                    // to the height and centred horizontally instead.
                    if (nheight > height1)
                    {
                        nheight = height1;
                        nwidth = (int)((float)height1 * (float)thumbnail.Width / (float)thumbnail.Height);
                        x = (width1 - nwidth) / 2;
                    }
                    else
                    {
                        // The width fit is kept. The leftover height is split evenly above and
                        // below, and integer division drops any odd pixel.
                        y = (height1 - nheight) / 2;
                    }
                }
                else
                {
                    nheight = height1;
                    nwidth = (int)((float)height1 * (float)thumbnail.Width / (float)thumbnail.Height);
                    // Mirror of the landscape case: the height fit made the image too wide, so it
                    // is refitted to the width and centred vertically.
                    if (nwidth > width1)
                    {
                        nwidth = width1;
                        nheight = (int)((float)width1 * (float)thumbnail.Height / (float)thumbnail.Width);
                        y = (height1 - nheight) / 2;
                    }
                    else
                    {
                        x = (width1 - nwidth) / 2;
                    }

                }

                // x and y are offsets inside the cell, so they are added to the cell origin given
                // by the caller.
                g.DrawImage(thumbnail, dx + x, dy + y, nwidth, nheight);

            }
            catch (Exception ex)
            {
                // On an exception nothing is drawn into the cell and the caller's loop carries on
                // with the next thumbnail.
                AjouteDebug("CombineImages1 " + ex.Message);
            }
        }
        /// <summary>
        /// Builds two outputs from the same two files: a width x height image and a widthLow x
        /// heightLow image, each split into left and right halves with no gap. Each source is
        /// stretched to fill its half, so aspect ratio is not kept. For width 1920, each half is
        /// 960 wide.
        /// </summary>
        private void Combine2Images(myViewBag v,
        string leftF,
            string rightF,
            string finalImage,
            int width, int height,
            string finalImageLow,
            int widthLow, int heightLow
            )
        {
            try
            {

                AjouteDebug("Combine2Images left=" + leftF + " right=" + rightF + " dest=" + finalImage +
                    " width=" + width + " height=" + height);

                // Integer division: an odd width such as 1921 gives 960-wide halves, and the last
                // pixel column is never drawn on.
                int w2 = width / 2;
                int h2 = height;

                System.Drawing.Bitmap imgPhoto = new System.Drawing.Bitmap(width, height);
                System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(imgPhoto);

                System.Drawing.Bitmap imgPhotoLow = new System.Drawing.Bitmap(widthLow, heightLow);
                System.Drawing.Graphics grPhotoLow = System.Drawing.Graphics.FromImage(imgPhotoLow);

                // Both canvases are cleared before drawing, so any area not covered by a source
                // keeps the cleared colour.
                grPhoto.Clear(Color.Transparent);
                grPhotoLow.Clear(Color.Transparent);

                // Each source is loaded once and drawn into both canvases, then disposed before
                // the next file is opened. Image.FromFile holds the file open until Dispose.
                System.Drawing.Image s1 = System.Drawing.Image.FromFile(leftF);
                grPhoto.DrawImage(s1, 0, 0, w2, h2);
                grPhotoLow.DrawImage(s1, 0, 0, widthLow / 2, heightLow);
                s1.Dispose();
                s1 = System.Drawing.Image.FromFile(rightF);
                grPhoto.DrawImage(s1, w2, 0, w2, h2);
                grPhotoLow.DrawImage(s1, widthLow / 2, 0, widthLow / 2, heightLow);
                s1.Dispose();
                grPhoto.Dispose();
                grPhotoLow.Dispose();
                // Only finalImage is passed to creeTousDirectory. The save of finalImageLow
                // further down relies on that path's folder already existing.
                v.myTELREVEXHelper.creeTousDirectory(finalImage);
                imgPhoto.Save(finalImage, System.Drawing.Imaging.ImageFormat.Jpeg);
                // Dispose errors are swallowed here so that the low-resolution save below still
                // runs.
                try
                {
                    imgPhoto.Dispose();
                }
                catch
                {
                }
                imgPhotoLow.Save(finalImageLow, System.Drawing.Imaging.ImageFormat.Jpeg);
                try
                {
                    imgPhotoLow.Dispose();
                }
                catch
                {
                }

            }
            catch (Exception ex)
            {
                // Any failure, such as a missing or unreadable source file, ends the method here.
                // Files already saved stay on disk, so a caller may find only the full-size
                // output.
                AjouteDebug("Combine2Images " + ex.Message);
            }
        }
        /// <summary>
        /// Same two-output layout as Combine2Images, but with a 10-pixel gap between the halves in
        /// the full image and 4 pixels in the low one. The right image is placed so that it ends
        /// exactly at the canvas edge.
        /// </summary>
        private void Combine2ImagesGap(myViewBag v,
        string leftF,
            string rightF,
            string finalImage,
            int width, int height,
            string finalImageLow,
            int widthLow, int heightLow
            )
        {
            try
            {

                AjouteDebug("Combine2Images left=" + leftF + " right=" + rightF + " dest=" + finalImage +
                    " width=" + width + " height=" + height);
                int gaph = 10;
                int gaph2 = 4;
                // For example, width 1920 gives w2 = 955: left covers 0-954 and right starts at
                // 965. With width 1921, w2 is still 955 but right starts at 966, so rounding
                // widens the gap to 11 instead of leaving an empty strip at the edge.
                int w2 = (width - gaph) / 2;
                int w3 = (widthLow - gaph2) / 2;
                int h2 = height;


                System.Drawing.Bitmap imgPhoto = new System.Drawing.Bitmap(width, height);
                System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(imgPhoto);

                System.Drawing.Bitmap imgPhotoLow = new System.Drawing.Bitmap(widthLow, heightLow);
                System.Drawing.Graphics grPhotoLow = System.Drawing.Graphics.FromImage(imgPhotoLow);

                grPhoto.Clear(Color.Transparent);
                grPhotoLow.Clear(Color.Transparent);

                System.Drawing.Image s1 = System.Drawing.Image.FromFile(leftF);
                grPhoto.DrawImage(s1, 0, 0, w2, h2);
                grPhotoLow.DrawImage(s1, 0, 0, w3, heightLow);

                s1.Dispose();
                s1 = System.Drawing.Image.FromFile(rightF);
                // The right image's position is taken from the canvas width rather than from w2 +
                // gap, so rounding leftovers go into the gap.
                grPhoto.DrawImage(s1, width - w2, 0, w2, h2);
                grPhotoLow.DrawImage(s1, widthLow - w3, 0, w3, heightLow);

                s1.Dispose();
                grPhoto.Dispose();
                grPhotoLow.Dispose();
                v.myTELREVEXHelper.creeTousDirectory(finalImage);
                imgPhoto.Save(finalImage, System.Drawing.Imaging.ImageFormat.Jpeg);
                try
                {
                    imgPhoto.Dispose();
                }
                catch
                {
                }
                imgPhotoLow.Save(finalImageLow, System.Drawing.Imaging.ImageFormat.Jpeg);
                try
                {
                    imgPhotoLow.Dispose();
                }
                catch
                {
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("Combine2Images " + ex.Message);
            }
        }

        /// <summary>
        /// Three equal columns separated by two gaps (10 pixels full size, 4 pixels low
        /// resolution), with the outer columns touching the canvas edges. For width 1920: w2 =
        /// (1920-20)/3 = 633, so the columns start at 0, 643 and 1287 (1920-633). The middle one
        /// ends at 1275, which leaves an 11-pixel gap on the right because of rounding.
        /// </summary>
        private void Combine3Images(myViewBag v,
        string leftF,
            string center,
            string rightF,
            string finalImage,
            int width, int height,
            string finalImageLow,
            int widthLow, int heightLow
            )
        {
            try
            {

                AjouteDebug("Combine3Images left=" + leftF + " right=" + rightF + " dest=" + finalImage +
                    " width=" + width + " height=" + height);
                int gaph = 10;
                int gaph2 = 4;

                int w2 = (width - 2 * gaph) / 3;
                // Low-resolution example: widthLow 480 gives w3 = (480-8)/3 = 157, with columns at
                // 0, 161 and 323.
                int w3 = (widthLow - 2 * gaph2) / 3;
                int h2 = height;


                System.Drawing.Bitmap imgPhoto = new System.Drawing.Bitmap(width, height);
                System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(imgPhoto);

                System.Drawing.Bitmap imgPhotoLow = new System.Drawing.Bitmap(widthLow, heightLow);
                System.Drawing.Graphics grPhotoLow = System.Drawing.Graphics.FromImage(imgPhotoLow);

                grPhoto.Clear(Color.Transparent);
                grPhotoLow.Clear(Color.Transparent);

                System.Drawing.Image s1 = System.Drawing.Image.FromFile(leftF);
                grPhoto.DrawImage(s1, 0, 0, w2, h2);
                grPhotoLow.DrawImage(s1, 0, 0, w3, heightLow);
                s1.Dispose();

                s1 = System.Drawing.Image.FromFile(center);
                // The centre column starts one column width plus one gap from the left edge. Only
                // the right column is anchored to the right edge.
                grPhoto.DrawImage(s1, w2 + gaph, 0, w2, h2);
                grPhotoLow.DrawImage(s1, w3 + gaph2, 0, w3, heightLow);
                s1.Dispose();

                s1 = System.Drawing.Image.FromFile(rightF);
                grPhoto.DrawImage(s1, width - w2, 0, w2, h2);
                grPhotoLow.DrawImage(s1, widthLow - w3, 0, w3, heightLow);

                s1.Dispose();
                grPhoto.Dispose();
                grPhotoLow.Dispose();
                v.myTELREVEXHelper.creeTousDirectory(finalImage);
                imgPhoto.Save(finalImage, System.Drawing.Imaging.ImageFormat.Jpeg);
                try
                {
                    imgPhoto.Dispose();
                }
                catch
                {
                }
                imgPhotoLow.Save(finalImageLow, System.Drawing.Imaging.ImageFormat.Jpeg);
                try
                {
                    imgPhotoLow.Dispose();
                }
                catch
                {
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("Combine2Images " + ex.Message);
            }
        }

        /// <summary>
        /// Four equal columns with three gaps, built the same way as Combine3Images. For width
        /// 1920: w2 = (1920-30)/4 = 472, so the columns start at 0, 482, 964 and 1448 (1920-472).
        /// The third column ends at 1435, which leaves a 12-pixel gap before the last one.
        /// </summary>
        private void Combine4Images(myViewBag v,
        string leftF,
            string center1,
            string center2,
        string rightF,
            string finalImage,
            int width, int height,
            string finalImageLow,
            int widthLow, int heightLow
            )
        {
            try
            {

                AjouteDebug("Combine4Images left=" + leftF + " right=" + rightF + " dest=" + finalImage +
                    " width=" + width + " height=" + height);
                int gaph = 10;
                int gaph2 = 4;

                int w2 = (width - 3 * gaph) / 4;
                int w3 = (widthLow - 3 * gaph2) / 4;
                int h2 = height;


                System.Drawing.Bitmap imgPhoto = new System.Drawing.Bitmap(width, height);
                System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(imgPhoto);

                System.Drawing.Bitmap imgPhotoLow = new System.Drawing.Bitmap(widthLow, heightLow);
                System.Drawing.Graphics grPhotoLow = System.Drawing.Graphics.FromImage(imgPhotoLow);

                grPhoto.Clear(Color.Transparent);
                grPhotoLow.Clear(Color.Transparent);

                System.Drawing.Image s1 = System.Drawing.Image.FromFile(leftF);
                grPhoto.DrawImage(s1, 0, 0, w2, h2);
                grPhotoLow.DrawImage(s1, 0, 0, w3, heightLow);
                s1.Dispose();

                s1 = System.Drawing.Image.FromFile(center1);
                grPhoto.DrawImage(s1, w2 + gaph, 0, w2, h2);
                grPhotoLow.DrawImage(s1, w3 + gaph2, 0, w3, heightLow);
                s1.Dispose();

                s1 = System.Drawing.Image.FromFile(center2);
                // The third column's offset is two column widths plus two gaps. The fourth is
                // again measured back from the right edge.
                grPhoto.DrawImage(s1, 2 * w2 + 2 * gaph, 0, w2, h2);
                grPhotoLow.DrawImage(s1, 2 * w3 + 2 * gaph2, 0, w3, heightLow);
                s1.Dispose();

                s1 = System.Drawing.Image.FromFile(rightF);
                grPhoto.DrawImage(s1, width - w2, 0, w2, h2);
                grPhotoLow.DrawImage(s1, widthLow - w3, 0, w3, heightLow);

                s1.Dispose();
                grPhoto.Dispose();
                grPhotoLow.Dispose();
                v.myTELREVEXHelper.creeTousDirectory(finalImage);
                imgPhoto.Save(finalImage, System.Drawing.Imaging.ImageFormat.Jpeg);
                try
                {
                    imgPhoto.Dispose();
                }
                catch
                {
                }
                imgPhotoLow.Save(finalImageLow, System.Drawing.Imaging.ImageFormat.Jpeg);
                try
                {
                    imgPhotoLow.Dispose();
                }
                catch
                {
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("Combine2Images " + ex.Message);
            }
        }
        /// <summary>
        /// Draws the fond background over a fixed 512x288 canvas and lays up to four thumbnails
        /// from imagesf over it in a 2x2 grid. If every file is portrait, it hands off to
        /// CombineImagesPortrait with the fondp background instead. An empty list skips the
        /// portrait check and produces the background alone.
        /// </summary>
        private void CombineImages(myViewBag v, string fond, string fondp, string finalImage,
            List<string> imagesf)
        {
            try
            {
                if (imagesf.Count > 0)
                {
                    // Each file's size is read with telrevexMediaInfos.fillInfos. Only width <
                    // height counts as portrait, so square images count toward the landscape
                    // layout.
                    int nbPortrait = 0;
                    for (int i = 0; i < imagesf.Count; i++)
                    {
                        telrevexMediaInfos im = new telrevexMediaInfos();
                        im.fillInfos(imagesf[i]);
                        int w = (int)im.width;
                        int h = (int)im.height;

                        AjouteDebug("CombineImages imagesf[i]=" + imagesf[i] +
                            " size=" + w + "x" + h);
                        if (w < h) nbPortrait++;
                    }
                    AjouteDebug("CombineImages imagesf.Count=" + imagesf.Count
                        + " p=" + nbPortrait);
                    // A single non-portrait file among the inputs is enough to keep the grid
                    // layout.
                    if (nbPortrait == imagesf.Count)
                    {
                        CombineImagesPortrait(v, fondp, finalImage, imagesf);
                        return;
                    }
                }

                int width = 512;
                int height = 288;

                int subWidth = 169;
                int subHeight = 95;

                System.Drawing.Bitmap imgPhoto = new System.Drawing.Bitmap(width, height);
                System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(imgPhoto);
                grPhoto.Clear(Color.Transparent);


                // The background is stretched to the whole canvas, whatever its own size.
                System.Drawing.Image t = System.Drawing.Image.FromFile(fond);
                grPhoto.DrawImage(t, 0, 0, width, height);
                t.Dispose();
                string f;
                if (imagesf.Count > 0)
                {
                    f = imagesf[0];
                    // A thumbnail of roughly cell size is requested. When null comes back the cell
                    // stays blank and the background shows through.
                    System.Drawing.Bitmap thumbnail = TELREVEXScheduler.Helper.WindowsThumbnailProvider.GetThumbnail(
                        f,
                        subWidth, subHeight, ThumbnailOptions.None);
                    if (thumbnail != null)
                    {
                        // Grid cells are 169x95. The columns start at x = 82 and 263 (82+169 =
                        // 251, a 12-pixel gap), and the rows at y = 64 and 171 (64+95 = 159, also
                        // a 12-pixel gap). The right edge of the grid is at 432.
                        CombineImages1(grPhoto, thumbnail, 82, 64,169,95);
                        thumbnail.Dispose();
                    }
                }
                if (imagesf.Count > 1)
                {
                    f = imagesf[1];
                    System.Drawing.Bitmap thumbnail = TELREVEXScheduler.Helper.WindowsThumbnailProvider.GetThumbnail(
                        f,
                        subWidth, subHeight, ThumbnailOptions.None);
                    if (thumbnail != null)
                    {
                        CombineImages1(grPhoto, thumbnail, 263, 64, 169, 95);
                        thumbnail.Dispose();
                    }
                }
                if (imagesf.Count > 2)
                {
                    f = imagesf[2];
                    System.Drawing.Bitmap thumbnail = TELREVEXScheduler.Helper.WindowsThumbnailProvider.GetThumbnail(
                        f,
                        subWidth, subHeight, ThumbnailOptions.None);
                    if (thumbnail != null)
                    {
                        CombineImages1(grPhoto, thumbnail, 82, 171, 169, 95);
                        thumbnail.Dispose();
                    }
                }

                // This is the last slot, so files past index 3 are ignored.
                if (imagesf.Count > 3)
                {
                    f = imagesf[3];
                    System.Drawing.Bitmap thumbnail = TELREVEXScheduler.Helper.WindowsThumbnailProvider.GetThumbnail(
                        f,
                        subWidth, subHeight, ThumbnailOptions.None);
                    if (thumbnail != null)
                    {
                        CombineImages1(grPhoto, thumbnail, 263, 171, 169, 95);
                        thumbnail.Dispose();
                    }
                }

                grPhoto.Dispose();
                v.myTELREVEXHelper.creeTousDirectory(finalImage);
                imgPhoto.Save(finalImage, System.Drawing.Imaging.ImageFormat.Jpeg);
                // The PNG copy's name comes from replacing ".jpg" everywhere in the path. If
                // finalImage does not contain ".jpg", tmp equals finalImage and the PNG save
                // writes over the JPEG just saved.
                string tmp = finalImage.Replace(".jpg", ".png");
                imgPhoto.Save(tmp, System.Drawing.Imaging.ImageFormat.Png);
                try
                {
                    imgPhoto.Dispose();
                }
                catch
                {
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("CombineImages " + ex.Message);
            }
        }

        /// <summary>
        /// Portrait variant on the same 512x288 canvas: up to three cells of 109x196 in one row at
        /// y = 66. The columns start at x = 88, 207 and 326 (88+109 = 197, a 10-pixel gap; 207+109
        /// = 316, another 10). A fourth or later file is not drawn.
        /// </summary>
        private void CombineImagesPortrait(myViewBag v, string fond, string finalImage,
            List<string> imagesf)
        {
            try
            {

                int width = 512;
                int height = 288;

                int subWidth = 109;
                int subHeight = 196;

                System.Drawing.Bitmap imgPhoto = new System.Drawing.Bitmap(width, height);
                System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(imgPhoto);
                grPhoto.Clear(Color.Transparent);


                System.Drawing.Image t = System.Drawing.Image.FromFile(fond);
                grPhoto.DrawImage(t, 0, 0, width, height);
                t.Dispose();
                string f;
                if (imagesf.Count > 0)
                {
                    f = imagesf[0];
                    System.Drawing.Bitmap thumbnail = TELREVEXScheduler.Helper.WindowsThumbnailProvider.GetThumbnail(
                        f,
                        subWidth, subHeight, ThumbnailOptions.None);
                    if (thumbnail != null)
                    {
                        CombineImages1(grPhoto, thumbnail, 88, 66, 109, 196);
                        thumbnail.Dispose();
                    }
                }
                if (imagesf.Count > 1)
                {
                    f = imagesf[1];
                    System.Drawing.Bitmap thumbnail = TELREVEXScheduler.Helper.WindowsThumbnailProvider.GetThumbnail(
                        f,
                        subWidth, subHeight, ThumbnailOptions.None);
                    if (thumbnail != null)
                    {
                        CombineImages1(grPhoto, thumbnail, 207, 66, 109, 196);
                        thumbnail.Dispose();
                    }
                }
                if (imagesf.Count > 2)
                {
                    f = imagesf[2];
                    System.Drawing.Bitmap thumbnail = TELREVEXScheduler.Helper.WindowsThumbnailProvider.GetThumbnail(
                        f,
                        subWidth, subHeight, ThumbnailOptions.None);
                    if (thumbnail != null)
                    {
                        CombineImages1(grPhoto, thumbnail, 326, 66, 109, 196);
                        thumbnail.Dispose();
                    }
                }

                grPhoto.Dispose();
                v.myTELREVEXHelper.creeTousDirectory(finalImage);
                imgPhoto.Save(finalImage, System.Drawing.Imaging.ImageFormat.Jpeg);
                // Same ".jpg"-to-".png" naming as in CombineImages, so the same overwrite happens
                // when the path has no ".jpg".
                string tmp = finalImage.Replace(".jpg", ".png");
                imgPhoto.Save(tmp, System.Drawing.Imaging.ImageFormat.Png);
                try
                {
                    imgPhoto.Dispose();
                }
                catch
                {
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("CombineImages " + ex.Message);
            }
        }


        /// <summary>
        /// Returns null without calling the TELREVEX method when validateString returns -1 for
        /// name.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]
        public string createMediaDirectory(string name,
            int type, int rootLevel, string title = "")
        {
            if (validateString(name, false) == -1) return null;
            return createMediaDirectoryTELREVEX(name,
                type, rootLevel, title);
        }

        /// <summary>
        /// Same name check as createMediaDirectory, then forwards rootLevel, emergency and title
        /// unchanged.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]
        public string createMasterDb(string name,
            int rootLevel, int emergency = 0, string title = "")
        {
            if (validateString(name, false) == -1) return null;
            return createMasterDbTELREVEX(name,
                rootLevel, emergency, title);
        }


        /// <summary>
        /// Unlike the two actions above, name is passed to moveMediaTELREVEX without a
        /// validateString check in this action.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]
        public string moveMedia(string name, int type, int newLevel, bool copyMode = false)
        {
            return moveMediaTELREVEX(name,
                type, newLevel, copyMode);
        }

        /// <summary>
        /// Returns whatever getMediaDurationTELREVEX produced: -1 or -2 for its failure cases,
        /// otherwise the item's stored duration.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]
        public int getMediaDuration(int id)
        {
            int duration = getMediaDurationTELREVEX(id);
            AjouteDebug("getMediaDuration duration=" + duration);
            return duration;
        }

        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]
        public IEnumerable<TelrevexAngMediaItem> addDatabase(int selectedID, int dirID)
        {
            return addTELREVEXDatabase(selectedID, dirID);
        }

        /// <summary>
        /// The ID list arrives in the POST body as an EmployeeDeleteList.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public void deleteDatabase(EmployeeDeleteList lid)
        {
            deleteTELREVEXDatabase(lid);
        }

        /// <summary>
        /// Declared as POST although it takes no arguments. It returns the TELREVEX font list
        /// unchanged.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public IEnumerable<TelrevexAngUserTable> getFontsList()
        {
            return getFontsListTELREVEX();
        }


        /// <summary>
        /// Depth-first walk over mil. Each item whose level equals the requested level is appended
        /// to res, and every folder (dirType 1) is then expanded by recursing with its compteur as
        /// the new level. Siblings come out in the dictionary's enumeration order, and the whole
        /// dictionary is scanned again at every level.
        /// </summary>
        private void getMediasFromUser1(myViewBag v, Dictionary<int, MediaItems> mil, int level,
            List<TelrevexAngMediaItem> res, int notBase64 = 0)
        {

            foreach (KeyValuePair<int, MediaItems> item in mil)
            {
                if (item.Value.level == level)
                {
                    // Called with root1 "" and type 0, so items without their own root get an
                    // empty prefix and fall into the videos branch. Type 0 never embeds a
                    // thumbnail.
                    addMediaItem(v, item.Value, res, "", 0, notBase64);

                    if (item.Value.dirType == 1)
                    {
                        getMediasFromUser1(v, mil, item.Value.compteur, res, notBase64);
                    }
                }

            }
        }


        /// <summary>
        /// Converts one MediaItems into a TelrevexAngMediaItem and appends it to res when res is
        /// not null. It returns null, without appending, for a null item, for the "_demandes"
        /// folder under types 5/15/16/17, and for a widget whose saved parameters mark it as not
        /// visible. root1 is used only when the item has no root of its own.
        /// </summary>
        private TelrevexAngMediaItem addMediaItem(myViewBag v, MediaItems mi,
            List<TelrevexAngMediaItem> res, string root1,
            int type = 0, int notBase64=0, bool negative = false,int specialParameter=0)
        {
            if (mi == null) return null;

            // The "_demandes" exclusion applies only to folders, and only for the database types.
            if (mi.dirType == 1)
            {
                if (type == 5 || type == 15 || type == 16 ||
                    type == 17)
                {
                    if (mi.name == "_demandes") return null;
                }

            }
            
            string root = root1;

            if (mi.root != "") root = mi.root;

            TelrevexAngMediaItem menu = new TelrevexAngMediaItem();

            menu.text = mi.name;
            menu.sizex = mi.sizex;
            menu.sizey = mi.sizey;

            // parent receives the item's level, which holds the compteur of the enclosing folder.
            // getMediasFromUser1 relies on that same link when it recurses.
            menu.parent = mi.level;
            menu.id = mi.compteur;
            menu.duration = mi.duration;
            menu.encoded = mi.encoded;
            menu.attached = mi.attached;
            menu.Param6 = mi.Param6;
            
            menu.archived = mi.archived;
            if (mi.archivedDate!=null)
                menu.archivedDate = mi.archivedDate.Value.ToString("dd/MM/yyyy HH:mm:ss");

            // If formatting throws, lastModified is simply left unset.
            try
            {
                menu.lastModified = mi.lastModified.ToString("dd/MM/yyyy HH:mm:ss");
            }
            catch
            {
            }

            menu.title = mi.title;

            if (negative)
            {

                // Maps id to -id-2, so 0 becomes -2 and 5 becomes -7. Every non-negative id ends
                // up at -2 or below and can never equal -1. Applying the same formula again gives
                // back the original id.
                menu.id = -menu.id - 2;
            }

            menu.type = mi.type;
            menu.subtype = mi.subtype;
            menu.dirType = mi.dirType;
            if (mi.dirType == 1)
            {
                // putArgument is called before var1, var5, thumbnailType and the default colours
                // are read, in both branches that read them.
                mi.putArgument();
                // var1 is a bit field: 2048 sets doNotCopy, 4096 sets allowAll, and 16384, 32768
                // and 65536 are tested below.
                if ((mi.var1 & 2048) == 2048)
                {
                    menu.doNotCopy = true;
                }

                if ((mi.var1 & 4096) == 4096)
                {
                    menu.allowAll = true;
                }

                // A per-user rights list overrides the 4096 bit. Entries are matched against the
                // user's familyCounter when it is non-zero, otherwise against Compteur. A matching
                // _right of 0 grants allowAll and any other value clears it. When several entries
                // match, the last one wins, and with no match the flag keeps the value set by the
                // bit test.
                if (mi._slRightL != null && mi._slRightL.Count > 0)
                {
                    int familyCounter = v.telrevexUser.Compteur;
                    if (v.telrevexUser.familyCounter != 0)
                    {
                        familyCounter = v.telrevexUser.familyCounter;
                    }
                    for (int i = 0; i < mi._slRightL.Count; i++)
                    {
                        if (mi._slRightL[i]._userID == familyCounter)
                        {
                            if (mi._slRightL[i]._right == 0) menu.allowAll = true;
                            else menu.allowAll = false;
                        }
                    }
                }

                if (mi.googleSync != 0)
                {
                    menu.googleSync = true;
                }

                if ((mi.var1 & 16384) == 16384)
                {
                    menu.doNotRename = true;
                }

                if ((mi.var1 & 32768) == 32768)
                {
                    menu.legal = true;
                }

                if ((mi.var1 & 65536) == 65536)
                {
                    menu.licence = true;
                }

                // Only bit 2 of var5 is read here. It sets hasVign.
                if ((mi.var5 & 2) == 2) menu.hasVign = true;

                if (mi.realName!="") menu.warn = true;

                // With specialParameter 1, the folder's direct children are fetched by level.
                // Child folders named Paysage, Portrait or Bandeau are counted, and sp becomes 1
                // when at least two are found. Two children with the same one of these names also
                // count as two.
                if (specialParameter == 1 )
                {
                    int count = 0;

                    List<MediaItems> lmi = 
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(
                             v.myTELREVEXHelper.TELREVEX.myCompanyID,
                             mi.compteur);
                    if (lmi!=null && lmi.Count>0)
                    {
                        for (int i=0;i< lmi.Count;i++)
                        {
                            if (lmi[i].dirType == 1)
                            {
                                if (lmi[i].Name == "Paysage") count++;
                                if (lmi[i].Name == "Portrait") count++;
                                if (lmi[i].Name == "Bandeau") count++;
                            }
                        }
                    }
                    AjouteDebug("addMediaItem specialParameter=" + specialParameter
                        + " count=" + count);

                    if (count>1)
                    {
                        menu.sp = 1;
                    }
                }


                if (mi.canvaId != "") menu.warnM = true;

                menu.thumbnailType = mi.thumbnailType;

                // defaultColor 0 means no default here, so a stored 1 is converted as if it were
                // 0.
                if (mi.defaultColor1 != 0)
                {
                    int v1 = mi.defaultColor1;
                    if (v1 == 1) v1 = 0;
                    menu.color1 = convertiValToColor(v1);
                }
                if (mi.defaultColor2 != 0)
                {
                    int v2 = mi.defaultColor2;
                    if (v2 == 1) v2 = 0;
                    menu.color2 = convertiValToColor(v2);
                }

            }
            else
            {
                // For files, canvaId is copied directly. The thumbnail type and colours are filled
                // only when specialParameter is 2, using the same colour mapping as for folders.
                menu.canvaId = mi.canvaId;
                if (specialParameter == 2)
                {
                    mi.putArgument();

                    menu.thumbnailType = mi.thumbnailType;

                    if (mi.defaultColor1 != 0)
                    {
                        int v1 = mi.defaultColor1;
                        if (v1 == 1) v1 = 0;
                        menu.color1 = convertiValToColor(v1);
                    }
                    if (mi.defaultColor2 != 0)
                    {
                        int v2 = mi.defaultColor2;
                        if (v2 == 1) v2 = 0;
                        menu.color2 = convertiValToColor(v2);
                    }
                }
            }

            // Every folder is marked as having items, without checking its contents.
            if (menu.dirType == 1) menu.hasItems = true;

            // Example: a root of "Clients\Logo A\" becomes "Clients/Logo%20A". fileUrl below is
            // built from the unnormalised root and gets its own replacements afterwards.
            menu.root = root;
            menu.root = menu.root.TrimEnd('\\');
            menu.root = menu.root.Replace("\\", "/");
            menu.root = menu.root.Replace(" ", "%20");

            string s = "";

            // type selects the media subfolder. It is used both for the TELREVEXCloud URL and for
            // the local path (s) that the thumbnail lookups use below. Any type not listed falls
            // into videos.
            switch (type)
            {
                case 1: // designs
                case 2:
                case 11: // widget RSS
                case 12: // video extern
                case 14: // EWS widget
                case 18: // youtube
                case 19: // twitter
                case 21: // instagram
                case 23: // facebook
                case 24: // availability
                case 25: // GLPI
                case 26: // wetime
                case 27: // flux 
                    // Example: type 18, root "Promo\" and name "clip 1" give
                    // "TELREVEXCloud:/medias/designs/Promo\clip 1". After the replacements below
                    // this becomes ".../designs/Promo/clip%201".
                    s = "\\designs\\";
                    menu.fileUrl = "TELREVEXCloud:/medias/designs/" +
                   root + mi.name;
                    break;
                case 3: // commandes
                    s = "\\commands\\";
                    menu.fileUrl = "TELREVEXCloud:/medias/commands/" +
                    root + mi.name;
                    break;
                case 4:
                    s = "\\templates\\";
                    menu.fileUrl = "TELREVEXCloud:/medias/templates/" +
                   root + mi.name;
                    break;
                case 5:
                case 15: // Bases de données + ajouter + consultation
                case 16:
                case 17:
                case 28: // liste Canva
                    s = "\\misc\\databases\\";
                    menu.fileUrl = "TELREVEXCloud:/medias/misc/databases/" +
                   root + mi.name;
                    break;
                case 6: // Editing template
                    s = "\\TVTSTemplate\\";
                    menu.fileUrl = "TELREVEXCloud:/medias/TVTSTemplate/" +
                   root + mi.name;
                    break;
                default:
                    s = "\\videos\\";

                    menu.fileUrl = "TELREVEXCloud:/medias/videos/" +
                   root + mi.name;
                    break;

            }

            if (menu.fileUrl != "")
            {
                // Every case of the switch sets fileUrl, so backslashes and spaces are always
                // converted here.
                menu.fileUrl = menu.fileUrl.Replace("\\", "/");
                menu.fileUrl = menu.fileUrl.Replace(" ", "%20");
            }

            // This tests the item's own type, not the type argument. For these folders base64
            // holds a fr-FR last-modified stamp as text, not image data.
            if (mi.dirType == 1 && (mi.type == 1 || mi.type == 2))
            {
                CultureInfo info = new CultureInfo("fr-FR");
                menu.base64 = mi.lastModified.ToString("dd/MM/yyyy HH:mm:ss", info);

                // When no description is stored, the folder's thumbnail is looked for under
                // mediasDir, first by the .png name and then by the same name with .jpg. If either
                // exists, description is set to the fixed marker text.
                if (mi.description == "")
                {
                    try
                    {
                        string notePath1 = mediasDir + s + root + mi.name;

                        string thumbNotePath = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteVideoDirTempName(notePath1);

                        if (System.IO.File.Exists(thumbNotePath))
                        {
                            menu.description = "thumbnail exist";

                        }
                        else
                        {
                            thumbNotePath = thumbNotePath.Replace(".png", ".jpg");
                            if (System.IO.File.Exists(thumbNotePath))
                            {
                                menu.description = "thumbnail exist";

                            }
                            else
                            {
                                AjouteDebug("addMediaItem doesn't exist for " + thumbNotePath);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        AjouteDebug("addMediaItem ImageToBase641 error: " + ex.Message);
                    }
                }
                else
                {
                    menu.description = mi.description;
                }
            }

            // Files only. The condition reduces to notBase64 == 0 or type 1 or 2, so design types
            // still get thumbnails when notBase64 is set.
            if (mi.name != "" &&
                mi.dirType == 0 && ((notBase64 == 0 || type == 1) || (type == 2)))
            {
                try
                {


                    // The local path uses the raw root and the type's subfolder s, with
                    // backslashes kept.
                    string notePath1 = mediasDir + s + root + mi.name;

                    string thumbNotePath;

                    // The type decides which naming helper locates the thumbnail. Types without a
                    // case use the video naming.
                    switch (type)
                    {
                        case 1:
                        case 2:
                            thumbNotePath = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteDesignTempName(notePath1);
                            break;
                        case 11: // widget RSS
                        case 12: // video extern
                        case 14: // EWS widget
                        case 18: // youtube
                        case 19: // twitter
                        case 21: // instagram
                        case 23: // facebook
                        case 24: // availability
                        case 25: // GLPI
                        case 26: // wetime
                        case 27: // flux 

                            thumbNotePath = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteWidgetTempName(notePath1);

                            String xmlNotePath = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteWidgetXMLName(notePath1);
                            try
                            {
                                
                                TVTWIDGETPARAMS tw = new TVTWIDGETPARAMS();
                                // A widget whose saved parameters load with visible false makes
                                // the method return null, so it is never appended to res. When the
                                // load throws or returns null, the item is kept.
                                TVTWIDGETPARAMS t = tw.load(xmlNotePath);
                                if (t!=null)
                                {
                                    if (t.visible==false)
                                    {
                                        // cas widget faux
                                        return null;
                                    }
                                }
                                else
                                {
                                    AjouteDebug("getVignetteWidgetTempName t = null");
                                }
                            }
                            catch
                            {

                            }

                            break;
                        case 4:
                        case 6:
                            thumbNotePath = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteEDesignTempName(notePath1);

                            break;

                        default:
                            thumbNotePath = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteVideoTempName(notePath1);
                            break;
                    }

                    // No embedding happens unless the thumbnail file exists.
                    if (System.IO.File.Exists(thumbNotePath))
                    {
                        string final = thumbNotePath;

                        
                        // Type 0, which is what getMediasFromUser1 passes, never embeds a
                        // thumbnail.
                        if (type != 0)
                        {
                            
                            try
                            {
                                // A .png sibling of the thumbnail is preferred when present. Its
                                // measured size then overwrites the sizex and sizey copied from
                                // the item.
                                string thumbNotePathTemp1 = final.Replace(".jpg", ".png");
                                if (System.IO.File.Exists(thumbNotePathTemp1))
                                {
                                    final = thumbNotePathTemp1;
                                }
                                telrevexMediaInfos im = new telrevexMediaInfos();
                                im.fillInfos(final);
                                menu.sizex = (int)im.width;
                                menu.sizey = (int)im.height;
                                byte[] imageArray = System.IO.File.ReadAllBytes(final);

                                menu.base64 = "data:image/png;base64," + Convert.ToBase64String(imageArray);
                            }
                            catch (Exception ex)
                            {
                                AjouteDebug("addMediaItem ImageToBase64 error: " + ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebug("addMediaItem ImageToBase64 error: " + ex.Message);
                }
            }
            // The item is appended only after all early returns have been passed, so a null return
            // always means nothing was appended.
            if (res != null) res.Add(menu);
            return menu;
        }


        /// <summary>
        /// Returns -1 when there is no view bag, when verifyIfUserCanAccessMedia returns null for
        /// the item's full name, or after an exception. Returns -2 when no item is found for id,
        /// and otherwise the stored duration.
        /// </summary>
        private int getMediaDurationTELREVEX(int id)
        {
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                AjouteDebug("getMediaDurationTELREVEX no viewbag");

                return -1;
            }

            try
            {
                string temp = getFullMediaItemName1(v, id, "");
                // A trailing backslash from getFullMediaItemName1 is removed before the name is
                // checked.
                temp = temp.TrimEnd('\\');

                List<TelrevexAngMediaItem> res = null;
                if (verifyIfUserCanAccessMedia(
                        v, temp, 0, false,
                        null) == null)
                {
                    AjouteDebug("getMediaDurationTELREVEX not authorized for ID=" + id + " name=" + temp);

                    return -1;
                }

                // The access check runs on the name before the item is fetched, so an unauthorized
                // id gives -1 even if the item is missing.
                MediaItems mi =
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(
                        v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
                if (mi == null)
                {
                    AjouteDebug("getMediaDurationTELREVEX no Media item found for id=" + id);

                    return -2;
                }


                return mi.duration;
            }
            catch (Exception e)
            {
                AjouteDebug("getMediaDurationTELREVEX  Exception error:" + e.Message.ToString());
            }

            // This line is reached only after an exception, because every path inside the try
            // returns.
            AjouteDebug("getMediaDurationTELREVEX helper is null");

            return -1;
        }

        /// <summary>
        /// Walks up from dirID through each item's level and appends every ancestor to res as a
        /// semicolon-separated list; dirID itself is not included. Example: 40 has level 12, 12 has
        /// level 3, 3 has level 0. With headID 0 the result is "12;3", and with headID 12 it is
        /// "12". A missing item leaves res as it was.
        /// </summary>
        private string getMediaItemDirectories1(myViewBag v, int dirID, string res, int headID)
        {
            MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(
                    v.myTELREVEXHelper.TELREVEX.myCompanyID, dirID);
            if (mi == null)
            {
                AjouteDebug("mi=null!");
            }
            else
            {
                if (mi.level != 0)
                {
                    // The first entry is written without a leading separator.
                    if (res == "")
                        res = mi.level.ToString();
                    else
                        res = res + ";" + mi.level;

                    bool ok = true;
                    // headID 0 means no limit. Otherwise headID is added to the list but the walk
                    // goes no higher.
                    if (headID != 0)
                    {
                        if (mi.level == headID) ok = false;
                    }

                    if (ok)
                    {
                        res = getMediaItemDirectories1(v, mi.level, res, headID);
                    }
                }
            }
            return res;
        }


        /// <summary>
        /// For each ID in order, resolves its full name and calls verifyIfUserCanAccessMedia with
        /// type 5 and the extra true flag. The first null result ends the method, so later IDs are
        /// not checked.
        /// </summary>
        private void deleteTELREVEXDatabase(EmployeeDeleteList lid)
        {
            AjouteDebug("deleteTELREVEXDatabase");
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                return;
            }
            try
            {

                // A null body, a null ID list or an empty ID list returns without doing anything.
                if (lid == null || lid.employeeIDs == null || lid.employeeIDs.Count == 0)
                {
                    return;
                }


                for (int i = 0; i < lid.employeeIDs.Count; i++)
                {
                    string temp = getFullMediaItemName1(v, lid.employeeIDs[i], "");
                    temp = temp.TrimEnd('\\');

                    AjouteDebug("deleteTELREVEXDatabase  doit regarder si peut détruire: " + temp);

                    List<TelrevexAngMediaItem> res = null;
                    if (verifyIfUserCanAccessMedia(
                            v, temp, 5, true,
                            null, true) == null)
                    {
                        AjouteDebug("deleteTELREVEXDatabase  PAS autorisée");

                        return;
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("deleteTELREVEXDatabase  Exception error:" + e.Message.ToString());
            }

            return;
        }
    }
}
