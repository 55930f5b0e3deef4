/*
 * Holds the CDN base locations for images and fonts and the set of assets already on disk. It
 * downloads a queue of assets through an IEnumerator that takes a completion callback.
 */
using System;
using SwrveUnity;
using SwrveUnity.Helpers;
using System.Collections.Generic;
using System.Collections;

namespace SwrveUnity
{
	public interface ISwrveAssetsManager
	{
		string CdnImages { get; set; }
		string CdnFonts{ get; set; }
		HashSet<string> AssetsOnDisk {
			get;
			set;
		}
		IEnumerator DownloadAssets( HashSet<SwrveAssetsQueueItem> assetsQueue, Action callBack );
	}
}
