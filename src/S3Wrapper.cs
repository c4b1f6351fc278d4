/*
 * Uploads files to an Amazon S3 bucket under an optional key prefix, skipping files that match
 * what is already stored. The constructor reads the bucket, credentials and -out_folder from the
 * arguments, builds the client with the given keys or the SDK's default credentials, and creates
 * the bucket if the account does not list it. PutObject compares each file with the object at the
 * same key by last-modified time and MD5. It then uploads with AES256 server-side encryption and
 * the reduced-redundancy storage class.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using Microsoft.CSharp;
using System.Security.Cryptography;

namespace File_Processor
{
    class S3Wrapper
    {
        private AmazonS3 s3Client;
        /// <summary>
        /// A non-empty default, so -bucket is optional.
        /// </summary>
        private string BucketName = "dalrorio";
        private string out_folder = "";
        private string AWSAccessKey = "";
        private string AWSSecretKey = "";

        public S3Wrapper(string[] args)
        {

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals("-bucket") && (args.Length > i + 1))
                {
                    BucketName = args[i + 1];
                }
                else if (args[i].Equals("-AWSAccessKey") && (args.Length > i + 1))
                {
                    AWSAccessKey = args[i + 1];
                }
                else if (args[i].Equals("-AWSSecretKey") && (args.Length > i + 1))
                {
                    AWSSecretKey = args[i + 1];
                }
                else if (args[i].Equals("-out_folder") && (args.Length > i + 1))
                {
                    out_folder = args[i + 1];
                    // Makes the prefix end in "/", so "photos" becomes "photos/". An empty value
                    // stays empty, and keys are then bare file names.
                    if (out_folder.Length > 0&&out_folder.Substring(out_folder.Length-1)!="/" )
                    {
                        out_folder += "/";
                    }
                }
            }
            // Explicit credentials are used only when both keys are given; otherwise the SDK's
            // default credential lookup applies.
            if (AWSAccessKey != "" && AWSSecretKey != "")
            {
             s3Client =
              AWSClientFactory.CreateAmazonS3Client(AWSAccessKey,AWSSecretKey);
            }
            else
            {
                s3Client = AWSClientFactory.CreateAmazonS3Client();
            }
            // Reached only when -bucket is followed by an empty value. The client exists, but the
            // bucket check is skipped and PutObject later refuses every file.
            if (String.IsNullOrEmpty(BucketName))
            {
                Console.WriteLine("Please specify a bucket. -bucket yourbucketname");
                return;
            }
            /*
            * Verify Bucket
            */
            var resp = s3Client.ListBuckets();
            // Bucket names are matched exactly against the account's list, and a missing bucket is
            // created with default settings.
            bool Bucketcheck_flg = false;
            foreach (S3Bucket bucket in resp.Buckets)
            {
                if (bucket.BucketName == BucketName)
                {
                    Bucketcheck_flg = true;
                    break;
                }
            }
            if (Bucketcheck_flg==false)
            {
                var putBucketRequest = new PutBucketRequest()
                      .WithBucketName(BucketName);

                s3Client.PutBucket(putBucketRequest);
            }
        }




        public bool PutObject(FileInfo file, string[] args)
        {
            /*
             * Verify Bucket
             */
            if (String.IsNullOrEmpty(BucketName))
            {
                Console.WriteLine("Please specify a bucket. -bucket yourbucketname");
                return false;
            }
            bool UploadFile_flg = true;

            // Listing with the exact key as prefix and a "/" delimiter also returns keys that
            // merely extend the name, so each key is compared in full below.
            var listRequest = new ListObjectsRequest { BucketName = BucketName, Prefix = out_folder + file.Name, Delimiter = "/" };
            var listResponse = s3Client.ListObjects(listRequest);
            foreach (S3Object item in listResponse.S3Objects)
            {
                Console.WriteLine(item.Key);
                // An existing object is skipped unless the local file was written after the stored
                // time or its MD5 differs from the ETag; either test alone forces an upload.
                if (out_folder + file.Name == item.Key)
                {
                    Console.WriteLine("File Exists in bucket: " + item.Key);
                    UploadFile_flg = false;
                    if (file.LastWriteTime > DateTime.Parse(item.LastModified))
                    {
                        Console.WriteLine("File has been modified (DateTime)");
                        UploadFile_flg = true;
                    }
                    // The ETag is compared in the quoted form in which S3 returns it.
                    if (item.ETag != "\"" + GetMD5HashFromFile(file.FullName) + "\"")
                    {
                        Console.WriteLine("File has been modified (MD5)");
                        UploadFile_flg = true;
                    }

                }
            }


            if (UploadFile_flg)
            {

                try
                {
                    var request = new PutObjectRequest();
                    request.WithBucketName(BucketName);
                    request.WithFilePath(file.FullName);
                    request.WithKey(out_folder + file.Name);
                    request.WithServerSideEncryptionMethod(ServerSideEncryptionMethod.AES256);
                    request.WithStorageClass(S3StorageClass.ReducedRedundancy);
                    request.WithGenerateChecksum(true);

                    Console.WriteLine("Putting File:" + file.FullName);
                    // The timeout is 2,400,000 milliseconds, which is 40 minutes.
                    request.WithTimeout(2400000);

                    s3Client.PutObject(request);
                    Console.WriteLine("Put Complete");
                    return true;


                }
                catch (AmazonS3Exception amazonS3Exception)
                {
                    // Credential errors get a hint, and other S3 errors print their details.
                    // Either way false is returned, while other exception types propagate to the
                    // caller's per-file catch.
                    if (amazonS3Exception.ErrorCode != null &&
                        (amazonS3Exception.ErrorCode.Equals("InvalidAccessKeyId") ||
                         amazonS3Exception.ErrorCode.Equals("InvalidSecurity")))
                    {
                        Console.WriteLine("Please check the provided AWS Credentials.");
                        Console.WriteLine("If you haven't signed up for Amazon S3, please visit http://aws.amazon.com/s3");
                    }
                    else
                    {
                        Console.WriteLine("Caught Exception: " + amazonS3Exception.Message);
                        Console.WriteLine("Response Status Code: " + amazonS3Exception.StatusCode);
                        Console.WriteLine("Error Code: " + amazonS3Exception.ErrorCode);
                        Console.WriteLine("Request ID: " + amazonS3Exception.RequestId);
                        Console.WriteLine("XML: " + amazonS3Exception.XML);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Hashes the whole file and returns the digest as 32 lowercase hex characters, the form
        /// that the ETag comparison above expects.
        /// </summary>
        private string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
