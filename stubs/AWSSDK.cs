// Stand-in for Amazon's AWS SDK for .NET 1.x, which no package registry serves: the members
// S3Wrapper calls, handing on to AWSSDK.S3 3.x, referenced under the alias AWSv3.
extern alias AWSv3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using V3 = AWSv3::Amazon.S3;

namespace Amazon
{
    /// <summary>
    /// Builds S3 clients for US East, as SDK 1.x did; the endpoint can be moved with the
    /// AWS_ENDPOINT_URL setting, and without keys the SDK's default lookup (AWS_ACCESS_KEY_ID and
    /// AWS_SECRET_ACCESS_KEY among others) gives them.
    /// </summary>
    public static class AWSClientFactory
    {
        public static AmazonS3 CreateAmazonS3Client()
        {
            return new AmazonS3(new V3.AmazonS3Client(Config()));
        }

        public static AmazonS3 CreateAmazonS3Client(string awsAccessKey, string awsSecretAccessKey)
        {
            return new AmazonS3(new V3.AmazonS3Client(awsAccessKey, awsSecretAccessKey, Config()));
        }

        // Checksums only where S3 requires them, so bodies are sent plain rather than aws-chunked.
        private static V3.AmazonS3Config Config()
        {
            return new V3.AmazonS3Config { RegionEndpoint = RegionEndpoint.USEast1, RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED };
        }
    }
}

namespace Amazon.S3
{
    public class AmazonS3 : IDisposable
    {
        private readonly V3.AmazonS3Client client;

        internal AmazonS3(V3.AmazonS3Client client)
        {
            this.client = client;
        }

        public ListBucketsResponse ListBuckets()
        {
            // Unlike SDK 1.x, where a failed call throws Amazon.S3.AmazonS3Exception, ListBuckets
            // here passes on the 3.x exception type unchanged, and so do PutBucket and
            // ListObjects. A catch of AmazonS3Exception around these calls does not see their
            // failures; only PutObject wraps its errors.
            return new ListBucketsResponse { Buckets = client.ListBuckets().Buckets.Select(b => new S3Bucket { BucketName = b.BucketName }).ToList() };
        }

        public void PutBucket(PutBucketRequest request)
        {
            client.PutBucket(request.BucketName);
        }

        public ListObjectsResponse ListObjects(ListObjectsRequest request)
        {
            var response = client.ListObjects(new V3.Model.ListObjectsRequest { BucketName = request.BucketName, Prefix = request.Prefix, Delimiter = request.Delimiter });
            return new ListObjectsResponse { S3Objects = response.S3Objects.Select(o => new S3Object { Key = o.Key, ETag = o.ETag, LastModified = o.LastModified.ToUniversalTime().ToString("o") }).ToList() };
        }

        public void PutObject(PutObjectRequest request)
        {
            try
            {
                client.PutObject(request.Request);
            }
            catch (V3.AmazonS3Exception e)
            {
                throw new AmazonS3Exception(e);
            }
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }

    public class AmazonS3Exception : Exception
    {
        internal AmazonS3Exception(V3.AmazonS3Exception e) : base(e.Message, e)
        {
            ErrorCode = e.ErrorCode;
            StatusCode = e.StatusCode;
            RequestId = e.RequestId;
            XML = e.ResponseBody;
        }

        public string ErrorCode { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }
        public string RequestId { get; private set; }
        public string XML { get; private set; }
    }
}

namespace Amazon.S3.Model
{
    public class S3Bucket
    {
        public string BucketName { get; set; }
    }

    public class ListBucketsResponse
    {
        public List<S3Bucket> Buckets { get; set; }
    }

    public class PutBucketRequest
    {
        internal string BucketName;

        public PutBucketRequest WithBucketName(string bucketName)
        {
            BucketName = bucketName;
            return this;
        }
    }

    public class ListObjectsRequest
    {
        public string BucketName { get; set; }
        public string Prefix { get; set; }
        public string Delimiter { get; set; }
    }

    public class S3Object
    {
        public string Key { get; set; }
        public string ETag { get; set; }
        /// <summary>
        /// ISO 8601 time in UTC.
        /// </summary>
        public string LastModified { get; set; }
    }

    public class ListObjectsResponse
    {
        public List<S3Object> S3Objects { get; set; }
    }

    public static class ServerSideEncryptionMethod
    {
        public static readonly V3.ServerSideEncryptionMethod AES256 = V3.ServerSideEncryptionMethod.AES256;
    }

    public static class S3StorageClass
    {
        public static readonly V3.S3StorageClass ReducedRedundancy = V3.S3StorageClass.ReducedRedundancy;
    }

    /// <summary>
    /// Each With... call sets the request that is sent; the body goes unchunked.
    /// </summary>
    public class PutObjectRequest
    {
        internal readonly V3.Model.PutObjectRequest Request = new V3.Model.PutObjectRequest { UseChunkEncoding = false };

        public PutObjectRequest WithBucketName(string bucketName) { Request.BucketName = bucketName; return this; }
        public PutObjectRequest WithFilePath(string filePath) { Request.FilePath = filePath; return this; }
        public PutObjectRequest WithKey(string key) { Request.Key = key; return this; }
        public PutObjectRequest WithServerSideEncryptionMethod(V3.ServerSideEncryptionMethod method) { Request.ServerSideEncryptionMethod = method; return this; }
        public PutObjectRequest WithStorageClass(V3.S3StorageClass storageClass) { Request.StorageClass = storageClass; return this; }
        public PutObjectRequest WithGenerateChecksum(bool generateChecksum) { Request.CalculateContentMD5Header = generateChecksum; return this; }
        /// <summary>
        /// Milliseconds.
        /// </summary>
        public PutObjectRequest WithTimeout(int timeout) { Request.Timeout = TimeSpan.FromMilliseconds(timeout); return this; }
    }
}

namespace Amazon.S3.Util
{
}
