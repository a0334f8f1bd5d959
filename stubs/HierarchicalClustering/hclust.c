/*
 * A stand-in for the native hierarchical clustering library (Elteno.Dxp.Data.HierarchicalClustering64.dll)
 * that Elteno.Dxp.Data's clustering calls (127 Computations/Clustering/NativeMethods.cs and
 * HierarchicalClustering.cs), written from those callers: the maker's own library, which can't be
 * had. It takes a matrix of doubles row by row, clusters its rows and/or its columns
 * agglomeratively with the distance or similarity measure, linkage and leaf ordering each
 * dendrogram is configured with, and gives back the merges (R's encoding, as
 * HierarchicalClusteringHierarchy reads them: -k the k-th row or column, k the cluster made at
 * step k, both from 1), the merge heights (distances growing, or for a similarity measure the
 * similarities falling, which the reader takes as such) and the leaf order (a permutation of 1..n).
 * Linkages are computed by the Lance-Williams update on the distances (a similarity s as 1 - s).
 * Progress goes to the caller's callback, which can stop the run. Memory and thread hints and the
 * method hints are kept and not needed.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

#define EXPORT __attribute__((visibility("default")))

/* ResultCode */
enum { HC_OK = 0, HC_NO_HANDLE = -1, HC_INVALID_ARGUMENT = -2, HC_MATRIX_VALUE_ASSIGNED_TWICE = -4,
	HC_UNASSIGNED_MATRIX_VALUE = -5, HC_NO_FREE_MEMORY = -7, HC_PROGRESS_EXIT = -8, HC_ERROR_NOT_ALLOCATED = -9,
	HC_INFINITE_VALUE_DETECTED = -12 };
/* DendrogramType, MergeIndex */
enum { ROWS = 1, COLUMNS = 2 };
/* ClusteringMethod */
enum { UPGMA = 1, WPGMA, WARD, SINGLE, COMPLETE, CENTROID };
/* SimilarityDistanceMeasure */
enum { CORRELATION = 1, UNSIGNED_CORRELATION, COSINE, TANIMOTO, EUCLIDEAN, CITY_BLOCK, SQUARE_EUCLIDEAN,
	HALF_SQUARE_EUCLIDEAN, SLOPE_EUCLIDEAN };
/* OrderingWeight */
enum { INPUT_AVERAGE_RANK = 1, AVERAGE_VALUE };
/* ProgressState: computing the distance matrix, building the tree */
enum { PROGRESS_DISTANCES = 1, PROGRESS_TREE = 2 };

typedef int (*ProgressCallback)(int state, int step, int total);

/* One dendrogram: its settings and, once computed, its n - 1 merges and n leaves. */
typedef struct Dendrogram {
	int configured, measure, method, ordering;
	int n;
	int *merge1, *merge2, *order;
	double *height;
} Dendrogram;

typedef struct Handle {
	double memory_hint;
	int threads, columns;
	int rows, cap;
	double *values;       /* rows x columns */
	unsigned char *set;   /* whether each value was given */
	Dendrogram dendrograms[2];
} Handle;

EXPORT void *CreateHCHandle(void)
{
	return calloc(1, sizeof(Handle));
}

static void dendrogram_free(Dendrogram *d)
{
	free(d->merge1); free(d->merge2); free(d->order); free(d->height);
	d->merge1 = d->merge2 = d->order = NULL; d->height = NULL; d->n = 0;
}

EXPORT void DisposeHCHandle(void **handle)
{
	if (!handle || !*handle) return;
	Handle *h = *handle;
	dendrogram_free(&h->dendrograms[0]);
	dendrogram_free(&h->dendrograms[1]);
	free(h->values); free(h->set); free(h);
	*handle = NULL;
}

EXPORT int SetMemoryHint(void *handle, double hint)
{
	if (!handle) return HC_NO_HANDLE;
	((Handle *)handle)->memory_hint = hint;
	return HC_OK;
}

EXPORT int SetThreadCount(void *handle, int threads)
{
	if (!handle) return HC_NO_HANDLE;
	if (threads < 1) return HC_INVALID_ARGUMENT;
	((Handle *)handle)->threads = threads;
	return HC_OK;
}

EXPORT int SetClusteringMethodHints(void *handle, int count, int *hints)
{
	(void)count; (void)hints;
	return handle ? HC_OK : HC_NO_HANDLE;
}

EXPORT int SetClusteringConfig(void *handle, int type, int measure, int method, int ordering)
{
	if (!handle) return HC_NO_HANDLE;
	if ((type != ROWS && type != COLUMNS) || measure < CORRELATION || measure > SLOPE_EUCLIDEAN || method < UPGMA || method > CENTROID
		|| (ordering != INPUT_AVERAGE_RANK && ordering != AVERAGE_VALUE))
		return HC_INVALID_ARGUMENT;
	Dendrogram *d = &((Handle *)handle)->dendrograms[type - 1];
	d->configured = 1; d->measure = measure; d->method = method; d->ordering = ordering;
	return HC_OK;
}

EXPORT int SetMatrixColumnCount(void *handle, int columns)
{
	if (!handle) return HC_NO_HANDLE;
	if (columns < 1) return HC_INVALID_ARGUMENT;
	((Handle *)handle)->columns = columns;
	return HC_OK;
}

/* Values from column start on of a row: a row begins with its column 0, the row before it ends. */
EXPORT int AddMatrixRow(void *handle, int start, int count, double *values)
{
	Handle *h = handle;
	if (!h) return HC_NO_HANDLE;
	if (h->columns < 1 || start < 0 || count < 0 || start + count > h->columns) return HC_INVALID_ARGUMENT;
	if (start == 0 || h->rows == 0) {
		if (h->rows == h->cap) {
			int cap = h->cap ? h->cap * 2 : 64;
			double *v = realloc(h->values, (size_t)cap * (size_t)h->columns * sizeof(double));
			unsigned char *s = v ? realloc(h->set, (size_t)cap * (size_t)h->columns) : NULL;
			if (!v || !s) { if (v) h->values = v; return HC_NO_FREE_MEMORY; }
			h->values = v; h->set = s; h->cap = cap;
		}
		memset(h->set + (size_t)h->rows * (size_t)h->columns, 0, (size_t)h->columns);
		h->rows++;
	}
	size_t base = (size_t)(h->rows - 1) * (size_t)h->columns;
	for (int i = 0; i < count; i++) {
		if (h->set[base + start + i]) return HC_MATRIX_VALUE_ASSIGNED_TWICE;
		h->values[base + start + i] = values[i];
		h->set[base + start + i] = 1;
	}
	return HC_OK;
}

/* The distance of items a and b, each a vector of m values at stride apart (a row's values, or a
 * column's down the rows); for a similarity measure, 1 less the similarity. */
static double distance(int measure, const double *a, const double *b, int m, size_t stride)
{
	double sa = 0, sb = 0, saa = 0, sbb = 0, sab = 0, d = 0;
	for (int k = 0; k < m; k++) {
		double x = a[k * stride], y = b[k * stride];
		sa += x; sb += y; saa += x * x; sbb += y * y; sab += x * y;
		if (measure == CITY_BLOCK) d += fabs(x - y);
		else if (measure == SLOPE_EUCLIDEAN) {
			/* the differences from one value to the next compared */
			if (k > 0) { double dx = x - a[(k - 1) * stride], dy = y - b[(k - 1) * stride]; d += (dx - dy) * (dx - dy); }
		}
		else d += (x - y) * (x - y);
	}
	switch (measure) {
	case CORRELATION:
	case UNSIGNED_CORRELATION: {
		double cov = sab - sa * sb / m, va = saa - sa * sa / m, vb = sbb - sb * sb / m;
		double r = va > 0 && vb > 0 ? cov / sqrt(va * vb) : 0;
		return 1 - (measure == CORRELATION ? r : fabs(r));
	}
	case COSINE: return 1 - (saa > 0 && sbb > 0 ? sab / sqrt(saa * sbb) : 0);
	case TANIMOTO: { double den = saa + sbb - sab; return 1 - (den != 0 ? sab / den : 0); }
	case EUCLIDEAN: case SLOPE_EUCLIDEAN: return sqrt(d);
	case HALF_SQUARE_EUCLIDEAN: return d / 2;
	default: return d;   /* CITY_BLOCK, SQUARE_EUCLIDEAN */
	}
}

static int is_similarity(int measure)
{
	return measure >= CORRELATION && measure <= TANIMOTO;
}

/* Clusters n items of m values each (item i's values from data + i * item_stride, value k at
 * value_stride apart). */
static int cluster(Dendrogram *d, const double *data, int n, int m, size_t item_stride, size_t value_stride,
	ProgressCallback progress)
{
	dendrogram_free(d);
	if (n < 1) return HC_OK;
	double *dist = malloc((size_t)n * (size_t)n * sizeof(double));
	int *size = malloc((size_t)n * sizeof(int)), *id = malloc((size_t)n * sizeof(int)), *alive = malloc((size_t)n * sizeof(int));
	/* for the leaf order: each cluster's first and second part (node numbers: leaves 0..n-1,
	 * merges n..2n-2) and its weight, the sum of its items' ranks or mean values */
	int *left = malloc((size_t)n * sizeof(int)), *right = malloc((size_t)n * sizeof(int));
	double *weight = malloc((size_t)(2 * n) * sizeof(double)), *count = malloc((size_t)(2 * n) * sizeof(double));
	d->merge1 = malloc((size_t)n * sizeof(int)); d->merge2 = malloc((size_t)n * sizeof(int));
	d->height = malloc((size_t)n * sizeof(double)); d->order = malloc((size_t)n * sizeof(int));
	if (!dist || !size || !id || !alive || !left || !right || !weight || !count || !d->merge1 || !d->merge2 || !d->height || !d->order) {
		free(dist); free(size); free(id); free(alive); free(left); free(right); free(weight); free(count);
		dendrogram_free(d);
		return HC_NO_FREE_MEMORY;
	}
	d->n = n;
	int rc = HC_OK;
	if (progress && progress(PROGRESS_DISTANCES, 0, n)) rc = HC_PROGRESS_EXIT;
	for (int i = 0; i < n && rc == HC_OK; i++) {
		dist[(size_t)i * n + i] = 0;
		for (int j = i + 1; j < n; j++) {
			double x = distance(d->measure, data + i * item_stride, data + j * item_stride, m, value_stride);
			if (isinf(x) || isnan(x)) { rc = HC_INFINITE_VALUE_DETECTED; break; }
			dist[(size_t)i * n + j] = dist[(size_t)j * n + i] = x;
		}
		double mean = 0;
		for (int k = 0; k < m; k++) mean += data[i * item_stride + k * value_stride];
		weight[i] = d->ordering == INPUT_AVERAGE_RANK ? i : (m ? mean / m : 0);
		count[i] = 1;
		size[i] = 1; id[i] = -(i + 1); alive[i] = i;
		if (progress && progress(PROGRESS_DISTANCES, i + 1, n)) rc = HC_PROGRESS_EXIT;
	}
	if (rc == HC_OK && progress && progress(PROGRESS_TREE, 0, n - 1)) rc = HC_PROGRESS_EXIT;
	/* each step joins the two nearest clusters (the first such pair in item order); slot a keeps
	 * the joined cluster, slot b leaves */
	for (int step = 0; step < n - 1 && rc == HC_OK; step++) {
		int a = -1, b = -1;
		double best = 0;
		for (int i = 0; i < n; i++) {
			if (alive[i] < 0) continue;
			for (int j = i + 1; j < n; j++) {
				if (alive[j] < 0) continue;
				double x = dist[(size_t)i * n + j];
				if (a < 0 || x < best) { best = x; a = i; b = j; }
			}
		}
		/* R's encoding: a row or column before a cluster, two clusters in the order they were made */
		int first = id[a], second = id[b];
		if ((first > 0 && second < 0) || (first > 0 && second > 0 && first > second) || (first < 0 && second < 0 && first < second)) {
			int t = first; first = second; second = t;
		}
		d->merge1[step] = first; d->merge2[step] = second;
		d->height[step] = is_similarity(d->measure) ? 1 - best : best;
		int node = n + step, na = size[a], nb = size[b];
		left[step] = alive[a]; right[step] = alive[b];
		count[node] = count[alive[a]] + count[alive[b]];
		weight[node] = (weight[alive[a]] * count[alive[a]] + weight[alive[b]] * count[alive[b]]) / count[node];
		/* the Lance-Williams update of the distances to the joined cluster */
		for (int k = 0; k < n; k++) {
			if (alive[k] < 0 || k == a || k == b) continue;
			double dka = dist[(size_t)k * n + a], dkb = dist[(size_t)k * n + b], nk = size[k], x;
			switch (d->method) {
			case SINGLE: x = dka < dkb ? dka : dkb; break;
			case COMPLETE: x = dka > dkb ? dka : dkb; break;
			case WPGMA: x = (dka + dkb) / 2; break;
			case CENTROID: x = (na * dka + nb * dkb) / (na + nb) - (double)na * nb * best / ((double)(na + nb) * (na + nb)); break;
			case WARD: x = ((na + nk) * dka + (nb + nk) * dkb - nk * best) / (na + nb + nk); break;
			default: x = (na * dka + nb * dkb) / (na + nb); break;   /* UPGMA */
			}
			dist[(size_t)k * n + a] = dist[(size_t)a * n + k] = x;
		}
		size[a] = na + nb;
		id[a] = step + 1;
		alive[a] = node;
		alive[b] = -1;
		if (progress && progress(PROGRESS_TREE, step + 1, n - 1)) rc = HC_PROGRESS_EXIT;
	}
	if (rc == HC_OK) {
		/* the leaf order: from the root down, the part of the lower weight (the lower mean rank
		 * of its items, or the lower mean of their values) first */
		int *stack = malloc((size_t)(2 * n) * sizeof(int)), top = 0, k = 0;
		stack[top++] = 2 * n - 2;
		while (top) {
			int node = stack[--top];
			if (node < n) { d->order[k++] = node + 1; continue; }
			int l = left[node - n], r = right[node - n];
			if (weight[r] < weight[l]) { int t = l; l = r; r = t; }
			stack[top++] = r;
			stack[top++] = l;
		}
		free(stack);
	}
	free(dist); free(size); free(id); free(alive); free(left); free(right); free(weight); free(count);
	if (rc != HC_OK) dendrogram_free(d);
	return rc;
}

EXPORT int ExecuteWithProgress(void *handle, ProgressCallback progress)
{
	Handle *h = handle;
	if (!h) return HC_NO_HANDLE;
	size_t total = (size_t)h->rows * (size_t)h->columns;
	for (size_t i = 0; i < total; i++) {
		if (!h->set[i]) return HC_UNASSIGNED_MATRIX_VALUE;
		if (isinf(h->values[i]) || isnan(h->values[i])) return HC_INFINITE_VALUE_DETECTED;
	}
	int rc = HC_OK;
	if (h->dendrograms[0].configured)
		rc = cluster(&h->dendrograms[0], h->values, h->rows, h->columns, (size_t)h->columns, 1, progress);
	if (rc == HC_OK && h->dendrograms[1].configured)
		rc = cluster(&h->dendrograms[1], h->values, h->columns, h->rows, 1, (size_t)h->columns, progress);
	return rc;
}

static Dendrogram *computed(void *handle, int type, int row, int count, int n_of)
{
	Handle *h = handle;
	if (!h || (type != ROWS && type != COLUMNS)) return NULL;
	Dendrogram *d = &h->dendrograms[type - 1];
	if (!d->order || row < 0 || count < 0 || row + count > n_of) return NULL;
	return d;
}

EXPORT int GetMergeData(void *handle, int type, int index, int row, int count, int *values)
{
	if (!handle) return HC_NO_HANDLE;
	Dendrogram *d = computed(handle, type, row, count, ((Handle *)handle)->dendrograms[(type == COLUMNS) ? 1 : 0].n - 1);
	if (!d || (index != 1 && index != 2)) return HC_ERROR_NOT_ALLOCATED;
	memcpy(values, (index == 1 ? d->merge1 : d->merge2) + row, (size_t)count * sizeof(int));
	return HC_OK;
}

EXPORT int GetHeightData(void *handle, int type, int row, int count, double *values)
{
	if (!handle) return HC_NO_HANDLE;
	Dendrogram *d = computed(handle, type, row, count, ((Handle *)handle)->dendrograms[(type == COLUMNS) ? 1 : 0].n - 1);
	if (!d) return HC_ERROR_NOT_ALLOCATED;
	memcpy(values, d->height + row, (size_t)count * sizeof(double));
	return HC_OK;
}

EXPORT int GetOrderData(void *handle, int type, int row, int count, int *values)
{
	if (!handle) return HC_NO_HANDLE;
	Dendrogram *d = computed(handle, type, row, count, ((Handle *)handle)->dendrograms[(type == COLUMNS) ? 1 : 0].n);
	if (!d) return HC_ERROR_NOT_ALLOCATED;
	memcpy(values, d->order + row, (size_t)count * sizeof(int));
	return HC_OK;
}
