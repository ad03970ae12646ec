/*
 * Static helpers for shuffling, random index selection, size formatting, Base64 and URL text
 * encoding, and DES encryption of strings. DesCipher turns UTF-8 text into Base64 ciphertext and
 * DesDecipher reverses it, both through one shared provider whose Key and IV are set again on
 * every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class XUtil
{
	public static void Shuffle<T>(this IList<T> list)  
	{  
		int n = list.Count;  
		// Walks n down from the end; each step swaps slot n with a slot picked by
		// GlobalManager.random.Next(n + 1), fixing slot n. Lists of 0 or 1 items stay unchanged.
		while (n > 1)  
		{  
			n--;  
			int k = GlobalManager.random.Next(n + 1);
			T value = list[k];  
			list[k] = list[n];  
			list[n] = value;  
		}  
	}

	// 随机选出int数组
	public static int[] RandomSelect(int n, int count)
	{
		int[] ret = new int[count];

		float m = count;
		float N = n;

		int ret_index = 0;
		// Selection sampling: index i is taken with chance m/N, picks still needed over indices
		// left, so picks come out ascending. Example n=4, count=2: index 0 with 2/4, then if taken
		// index 1 with 1/3. Once m equals N the chance is 1, so remaining indices are all taken;
		// count above n fails the assert.
		for (int i=0; i<n; ++i)
		{
			if (UnityEngine.Random.value <= m / N)
			{
				ret[ret_index++] = i;
				--m;
			}

			--N;
		}

		GlobalManager.Assert(ret_index == count);

		return ret;
	}

	// for print
	public static string FormatM(int bytes)
	{
		// Divides by 1024 twice and keeps one decimal: 1572864 gives 1.5M.
		float m = bytes / 1024.0f / 1024.0f;
		return m.ToString("F1") + "M";
	}

	public static string FormatSpeed(int bytes)
	{
		// Integer division drops the remainder: 1536 bytes gives 1KB/S.
		int kb = bytes / 1024;
		return kb + "KB/S";
	}

	// Base64加密
	public static string Base64Encode(string plainText)
	{
		byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
		return System.Convert.ToBase64String(plainTextBytes);
	}
	
	// Base64解密
	public static string Base64Decode(string base64EncodedData)
	{
		byte[] base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
		return System.Text.Encoding.UTF8.GetString(base64EncodedBytes, 0, base64EncodedBytes.Length);
	}
	
	public static string UrlEncode(String str)
	{
		return Uri.EscapeDataString(str);
	}
	
	public static string UrlDecode(String str)
	{
		return Uri.UnescapeDataString(str);
	}
	
	static DESCryptoServiceProvider s_desSp = new DESCryptoServiceProvider();
	
	public static string DesCipher(string str, string key, string iv)
	{
		// DES takes an 8-byte key and an 8-byte IV, so key and iv must encode to 8 bytes in UTF-8.
		byte[] desKey = System.Text.Encoding.UTF8.GetBytes(key);
		s_desSp.Key = desKey;
		s_desSp.IV = System.Text.Encoding.UTF8.GetBytes(iv);
		
		ICryptoTransform des = s_desSp.CreateEncryptor();
		byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(str);
		
		GlobalManager.Assert(desKey.Length == 8);
		
		// Uses the provider's default mode and padding; the result is Base64 so it can travel as
		// text.
		byte[] finalBytes = des.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
		
		return System.Convert.ToBase64String(finalBytes);
	}
	
	public static string DesDecipher(string str, string key, string iv)
	{
		byte[] desKey = System.Text.Encoding.UTF8.GetBytes(key);
		s_desSp.Key = desKey;
		s_desSp.IV = System.Text.Encoding.UTF8.GetBytes(iv);
		
		ICryptoTransform des = s_desSp.CreateDecryptor();
		byte[] inputBytes = System.Convert.FromBase64String(str);
		
		GlobalManager.Assert(desKey.Length == 8);
		
		// Key, IV and padding must match what DesCipher used, or decryption throws or yields other
		// bytes.
		byte[] finalBytes = des.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
		
		return System.Text.Encoding.UTF8.GetString(finalBytes);
	}

	public static void Test()
	{
		TestDes();
	}

	static void TestDes()
	{
		// true
		string inputStr = "xxxxyyyy";
		string key = "KEY_HERE";
		// A round trip with the key reused as IV must return the input.
		GlobalManager.Assert(DesDecipher(DesCipher(inputStr, key, key), key, key) .Equals(inputStr));
	
		inputStr = "8tB9wtE1/03d/Kw056jtrGypEAgyV1B7PGkeE+w4aUl5/Ltk2n+bRCnwFHnjkJk6VECEUdYdKrnyR6WNinNzJxMGg9geybOecylEeVdH/VPkum8mbKj7RxCCgiKU7R6iB5Znc2Afjjejie4PhWrYkw==";
		// Deciphers a fixed Base64 ciphertext and discards the result, so this only checks it runs
		// without throwing.
		DesDecipher(inputStr, key, key);
	}
}
